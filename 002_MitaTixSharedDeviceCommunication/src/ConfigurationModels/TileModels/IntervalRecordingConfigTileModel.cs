/*
 * Tile showing the two measurement intervals and the averaging count. The secondary interval and
 * the count come from the event recording configuration, so it draws on both services.
 */
using System;
using System.Windows.Input;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.TileModels
{
    public class IntervalRecordingConfigTileModel : ConfigTileModel
    {
        private readonly IRecordingConfiguration _recordingConfiguration;
        private readonly IEventRecordingConfiguration _eventRecordingConfiguration;

        public IntervalRecordingConfigTileModel(ICommand navigate, IDevice device, IRecordingConfiguration recordingConfiguration,
            IEventRecordingConfiguration eventRecordingConfiguration)
            : base(navigate, device)
        {
            _recordingConfiguration = recordingConfiguration;
            _eventRecordingConfiguration = eventRecordingConfiguration;
        }

        public bool PrimaryIntervalActive { get; private set; }

        public TimeSpan PrimaryInterval { get; private set; }

        public bool SecondaryIntervalActive { get; private set; }

        public TimeSpan SecondaryInterval { get; private set; }

        public int MeasurementsForAverage { get; private set; }

        protected override void ReadSummary()
        {
            // Each interval's active flag is read separately from its length, so a length is shown
            // even when its flag is false.
            PrimaryIntervalActive = _recordingConfiguration.PrimaryIntervalActive(Device);
            PrimaryInterval = _recordingConfiguration.ReadMeasurementInterval(Device);
            SecondaryIntervalActive = _recordingConfiguration.SecondaryIntervalActive(Device);
            // The secondary interval is the event-triggered interval, a 16-bit count of seconds at
            // offset 2 of the F114 block. The averaging count is byte 4 of the same block, so
            // these two calls read that block twice.
            SecondaryInterval = _eventRecordingConfiguration.ReadEventTriggeredInterval(Device);
            MeasurementsForAverage = _eventRecordingConfiguration.ReadMeasurementAmountForAverage(Device);
        }
    }
}
