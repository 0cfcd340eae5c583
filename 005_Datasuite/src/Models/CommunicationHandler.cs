using System;
using Datasuite.Services;
using MitaTix.Shared.Entities.Device;
using NLog;

namespace Datasuite.Models
{
    /// <summary>
    /// Marks a scope in which the program talks to a device: while one is open, port changes start
    /// no new device search. Given a device, its communication stays open for the whole scope.
    /// </summary>
    public class CommunicationHandler : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly string _owner;
        private readonly IDevice _device;
        private readonly bool _blocksPortChanges;
        private bool _disposed;

        public CommunicationHandler() : this("Unknown")
        {
        }

        public CommunicationHandler(string owner) : this(owner, true)
        {
        }

        /// <param name="owner">Who communicates, for the log.</param>
        /// <param name="blocksPortChanges">Whether port changes wait until this scope ends.</param>
        public CommunicationHandler(string owner, bool blocksPortChanges)
        {
            _owner = owner;
            _blocksPortChanges = blocksPortChanges;
            if (_blocksPortChanges) DeviceConnections.Instance.Begin();
            Logger.Debug($"Communication of {_owner} started");
        }

        public CommunicationHandler(string owner, IDevice device) : this(owner)
        {
            _device = device;
            _device?.Communication.open(_owner);
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _device?.Communication.close(_owner);
            if (_blocksPortChanges) DeviceConnections.Instance.End();
            Logger.Debug($"Communication of {_owner} ended");
        }
    }
}
