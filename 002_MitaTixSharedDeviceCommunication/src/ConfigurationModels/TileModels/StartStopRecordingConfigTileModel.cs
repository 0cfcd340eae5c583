/*
 * Tile showing the recording status, with commands to start or stop a measurement. On load it
 * reads the status and, only while the device waits for its start time, computes the start time
 * less the device clock. A timer then lowers that span by one second per tick until it reaches
 * zero. PrepareReload and each new load dispose any previous timer before a new one can be
 * created.
 */
using System;
using System.Threading;
using System.Windows.Input;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.DeviceCommunication.ReadDeviceStatus;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.TileModels
{
    /// <summary>
    /// The recording state with start and stop. While the device waits for its start time,
    /// IntervalStartIn counts down each second until the start.
    /// </summary>
    public class StartStopRecordingConfigTileModel : ConfigTileModel
    {
        private readonly IRecordingConfiguration _recordingConfiguration;
        private readonly IReadRecordingStatusService _readRecordingStatus;
        private Timer _countdown;

        public StartStopRecordingConfigTileModel(ICommand navigate, IDevice device, IRecordingConfiguration recordingConfiguration,
            IReadRecordingStatusService readRecordingStatus)
            : base(navigate, device)
        {
            _recordingConfiguration = recordingConfiguration;
            _readRecordingStatus = readRecordingStatus;
        }

        public RecordingStatus RecordingStatus { get; private set; }

        public TimeSpan? IntervalStartIn { get; private set; }

        /// <summary>
        /// Start and stop only send the command; RecordingStatus stays as last read until the next
        /// load.
        /// </summary>
        public void StartRecord()
        {
            _recordingConfiguration.StartMeasurement(Device);
        }

        public void StopRecord()
        {
            _recordingConfiguration.StopMeasurement(Device);
        }

        public override void PrepareReload()
        {
            base.PrepareReload();
            _countdown?.Dispose();
        }

        protected override void ReadSummary()
        {
            _countdown?.Dispose();
            RecordingStatus = _readRecordingStatus.ReadRecordingStatus(Device);
            // For example, a start of 12:00:30 and a device clock of 12:00:00 give 30 s. A start
            // already past gives a negative span, which the first tick turns into zero.
            IntervalStartIn = RecordingStatus == RecordingStatus.WaitingForStartTime
                ? _recordingConfiguration.ReadRecordStartTime(Device) - _recordingConfiguration.ReadDeviceTime(Device)
                : (TimeSpan?)null;
            if (IntervalStartIn.HasValue)
                _countdown = new Timer(CountDown, null, 1000, 1000);
        }

        private void CountDown(object state)
        {
            // Steps down one second, clamping anything at or below one second to zero; at zero the
            // timer is disposed but the change is still raised.
            IntervalStartIn = IntervalStartIn > TimeSpan.FromSeconds(1) ? IntervalStartIn - TimeSpan.FromSeconds(1) : TimeSpan.Zero;
            if (IntervalStartIn == TimeSpan.Zero)
                _countdown?.Dispose();
            OnPropertyChanged(nameof(IntervalStartIn));
        }
    }
}
