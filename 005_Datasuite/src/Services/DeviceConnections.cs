using System.Threading;

namespace Datasuite.Services
{
    /// <summary>
    /// Counts the open communication scopes (CommunicationHandler) of the program.
    /// </summary>
    public class DeviceConnections
    {
        private int _count;

        public static DeviceConnections Instance { get; } = new DeviceConnections();

        public bool IsCommunicating => Volatile.Read(ref _count) > 0;

        internal void Begin() => Interlocked.Increment(ref _count);

        internal void End() => Interlocked.Decrement(ref _count);
    }
}
