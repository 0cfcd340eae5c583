namespace Garviza.IO.Communication
{
    /// <summary>
    /// A bus port of this library: the port interface of MitaTix.Shared.Entities, so that one set
    /// of port classes serves both.
    /// </summary>
    public interface ICommunication : MitaTix.Shared.Entities.Communication.ICommunication
    {
    }
}
