/*
 * Keeps two copies of the device name and comment: the values last read from the device and the
 * editable ones bound through DeviceName and DeviceComment. ReadAttributesFromDevice fills only
 * the read pair, and ResetAttributes copies that pair into the editable one, raising a change for
 * each. IsDirty compares the pairs with string inequality. SaveChangedAttributesToDevice writes
 * only the fields that differ, so an untouched name causes no device write.
 */
using Microsoft.Extensions.Logging;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models
{
    /// <summary>
    /// Edits the device name (shorter than 64 characters) and comment (shorter than 384).
    /// </summary>
    public class DeviceInfoConfigModel : ConfigModel
    {
        private readonly IGeneralDeviceConfiguration _generalDeviceConfiguration;
        private readonly IValidationErrorMessages _errorMessages;

        /// <summary>
        /// Values as last read from the device; IsDirty and the save compare against them and
        /// ResetAttributes restores them.
        /// </summary>
        private string _readDeviceName;
        private string _readDeviceComment;
        private string _deviceName;
        private string _deviceComment;

        public DeviceInfoConfigModel(ILogger logger, IDevice device, IGeneralDeviceConfiguration generalDeviceConfiguration, IValidationErrorMessages errorMessages)
            : base(logger, device)
        {
            _generalDeviceConfiguration = generalDeviceConfiguration;
            _errorMessages = errorMessages;
        }

        public string DeviceName
        {
            get => _deviceName;
            set
            {
                _deviceName = value;
                OnPropertyChanged(nameof(DeviceName));
            }
        }

        public string DeviceComment
        {
            get => _deviceComment;
            set
            {
                _deviceComment = value;
                OnPropertyChanged(nameof(DeviceComment));
            }
        }

        /// <summary>
        /// Dirty only after loading; two nulls compare equal, but a null and an empty string do
        /// not.
        /// </summary>
        public override bool IsDirty => HasLoaded && (DeviceName != _readDeviceName || DeviceComment != _readDeviceComment);

        protected override void ReadAttributesFromDevice()
        {
            _readDeviceName = _generalDeviceConfiguration.ReadDeviceName(Device);
            _readDeviceComment = _generalDeviceConfiguration.ReadDeviceComment(Device);
        }

        protected override void SaveChangedAttributesToDevice()
        {
            // Each field is written only when it differs from what was read; the read values are
            // not refreshed here, so they keep the pre-save text until the next read.
            if (DeviceName != _readDeviceName)
                _generalDeviceConfiguration.WriteDeviceName(Device, DeviceName);
            if (DeviceComment != _readDeviceComment)
                _generalDeviceConfiguration.WriteDeviceComment(Device, DeviceComment);
        }

        protected override void Validate()
        {
            // The condition passed is true at 64 characters or more; a null name counts as length
            // 0 and so passes.
            SetError(nameof(DeviceName), (DeviceName?.Length ?? 0) >= 64, _errorMessages.DeviceNameMustBeShorterThan64Chars);
            SetError(nameof(DeviceComment), (DeviceComment?.Length ?? 0) >= 384, _errorMessages.DeviceCommentMustBeShorterThan384Chars);
        }

        protected override void ResetAttributes()
        {
            DeviceName = _readDeviceName;
            DeviceComment = _readDeviceComment;
        }

        protected override void PropertyChangedAllAttributes()
        {
            OnPropertyChanged(nameof(DeviceName));
            OnPropertyChanged(nameof(DeviceComment));
            OnPropertyChanged(nameof(IsDirty));
        }
    }
}
