/*
 * Holds two independent times: DeviceTime, read from the device clock and set only inside the
 * class, and DeviceTimeToWrite, a nullable value set from outside. Once loaded, the model is dirty
 * whenever a value to write is present. Saving writes that value and nothing else. Resetting
 * clears it back to null rather than restoring anything read.
 */
using System;
using Microsoft.Extensions.Logging;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models
{
    /// <summary>
    /// Shows the device clock and writes DeviceTimeToWrite, which the caller fills (the current
    /// time in the chosen zone).
    /// </summary>
    public class DeviceTimeConfigModel : ConfigModel
    {
        private readonly IRecordingConfiguration _recordingConfiguration;

        private DateTime _deviceTime;
        /// <summary>
        /// Null means nothing to write; any value, even one equal to DeviceTime, makes the model
        /// dirty.
        /// </summary>
        private DateTime? _deviceTimeToWrite;

        public DeviceTimeConfigModel(ILogger logger, IDevice device, IRecordingConfiguration recordingConfiguration)
            : base(logger, device)
        {
            _recordingConfiguration = recordingConfiguration;
        }

        public DateTime DeviceTime
        {
            get => _deviceTime;
            private set
            {
                _deviceTime = value;
                OnPropertyChanged(nameof(DeviceTime));
            }
        }

        public DateTime? DeviceTimeToWrite
        {
            get => _deviceTimeToWrite;
            set
            {
                _deviceTimeToWrite = value;
                OnPropertyChanged(nameof(DeviceTimeToWrite));
            }
        }

        public override bool IsDirty => HasLoaded && DeviceTimeToWrite.HasValue;

        protected override void ReadAttributesFromDevice()
        {
            DeviceTime = _recordingConfiguration.ReadDeviceTime(Device);
        }

        protected override void SaveChangedAttributesToDevice()
        {
            if (DeviceTimeToWrite.HasValue)
                _recordingConfiguration.WriteDeviceTime(Device, DeviceTimeToWrite.Value);
        }

        /// <summary>
        /// Nothing is checked, so any DateTime is accepted for writing.
        /// </summary>
        protected override void Validate()
        {
        }

        protected override void ResetAttributes()
        {
            DeviceTimeToWrite = null;
        }

        protected override void PropertyChangedAllAttributes()
        {
            OnPropertyChanged(nameof(DeviceTime));
            OnPropertyChanged(nameof(DeviceTimeToWrite));
            OnPropertyChanged(nameof(IsDirty));
        }
    }
}
