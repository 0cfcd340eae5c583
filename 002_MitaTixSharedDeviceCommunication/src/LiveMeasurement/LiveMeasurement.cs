using System;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.DeviceCommunication.LiveMeasurement
{
    /// <summary>
    /// Reads the channel values (F73) on a thread-pool timer and raises DataReceived with the UTC
    /// time and one value per channel, in the order of the given channels (by default the
    /// device type's physical channels without None). A channel the device lacks gives null. A tick
    /// that is still reading when the next one is due is skipped.
    /// </summary>
    public class LiveMeasurement : ILiveMeasurement
    {
        private readonly ILogger _logger;
        private readonly object _tickLock = new object();
        private Timer _timer;

        public LiveMeasurement(ILogger logger)
        {
            _logger = logger;
        }

        public bool IsRunning { get; private set; }

        public event EventHandler<Measurements> DataReceived;

        public void Start(TimeSpan interval, IDevice device)
        {
            Start(interval, device.DeviceInfo.PhysicalChannelTypes.Where(x => x != ChannelType.None).ToArray(), device);
        }

        public void Start(TimeSpan interval, ChannelInfo[] channelsInfo, IDevice device)
        {
            Start(interval, channelsInfo.Select(x => x.ChannelType).ToArray(), device);
        }

        public void Stop()
        {
            IsRunning = false;
            _timer?.Dispose();
            _timer = null;
        }

        private void Start(TimeSpan interval, ChannelType[] channels, IDevice device)
        {
            Stop();
            var deviceChannels = new ChannelProvider.ChannelProvider().ReadAvailableChannelsFromDevice(device);
            var present = channels.Select(x => deviceChannels.Contains(x)).ToArray();
            IsRunning = true;
            _timer = new Timer(x => Tick(device, channels, present), null, TimeSpan.Zero, interval);
        }

        private void Tick(IDevice device, ChannelType[] channels, bool[] present)
        {
            if (!Monitor.TryEnter(_tickLock))
                return;
            try
            {
                var values = channels.Select((x, i) => present[i]
                    ? GarvizaProtocol.ToValue(GarvizaProtocol.F73(device.Communication, device.Address, x)) : null).ToArray();
                if (IsRunning)
                    DataReceived?.Invoke(this, new Measurements { Time = DateTime.UtcNow, Values = values });
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Live measurement could not read the channel values");
            }
            finally
            {
                Monitor.Exit(_tickLock);
            }
        }
    }
}
