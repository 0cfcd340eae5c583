namespace MitaTix.Shared.Entities.FileFormat
{
    /// <summary>How the remote transmission unit that recorded sends its data.</summary>
    public class RemoteTransmissionUnitInfo
    {
        public int ConnectionTypeId { get; set; }
    }
}
