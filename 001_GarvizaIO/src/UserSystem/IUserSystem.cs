namespace Garviza.IO.UserSystem
{
    /// <summary>The system the devices are connected to (ports, found devices).</summary>
    public interface IUserSystem
    {
    }
}
