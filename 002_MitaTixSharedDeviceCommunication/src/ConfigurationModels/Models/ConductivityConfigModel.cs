/*
 * Edits one setting, the conductivity measuring range, through IConductivityConfiguration. It
 * keeps the value read at Load apart from the edited MeasuringRange that Reset restores.
 */
using Microsoft.Extensions.Logging;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models
{
    /// <summary>
    /// Edits the conductivity measuring range (full scale in mS/cm, 1 to 200).
    /// </summary>
    public class ConductivityConfigModel : ConfigModel
    {
        /// <summary>
        /// Both bounds are inclusive: 1 and 200 pass, while 0 and 201 fail.
        /// </summary>
        public const int MinimumRange = 1;
        public const int MaximumRange = 200;

        private readonly IConductivityConfiguration _conductivityConfiguration;
        private readonly IValidationErrorMessages _errorMessages;

        private int _readMeasuringRange;
        private int _measuringRange;

        public ConductivityConfigModel(ILogger logger, IDevice device, IConductivityConfiguration conductivityConfiguration, IValidationErrorMessages errorMessages)
            : base(logger, device)
        {
            _conductivityConfiguration = conductivityConfiguration;
            _errorMessages = errorMessages;
        }

        public int MeasuringRange
        {
            get => _measuringRange;
            set
            {
                _measuringRange = value;
                // Notifies on every set, even when the value is unchanged. IsDirty is not notified
                // here, only by PropertyChangedAllAttributes.
                OnPropertyChanged(nameof(MeasuringRange));
            }
        }

        /// <summary>
        /// False before the first Load, even if MeasuringRange was set.
        /// </summary>
        public override bool IsDirty => HasLoaded && MeasuringRange != _readMeasuringRange;

        protected override void ReadAttributesFromDevice()
        {
            _readMeasuringRange = _conductivityConfiguration.ReadConductivityMeasuringRange(Device);
        }

        protected override void SaveChangedAttributesToDevice()
        {
            // Writes the range every time; Save does not check IsDirty.
            _conductivityConfiguration.WriteConductivityMeasuringRange(Device, MeasuringRange);
        }

        protected override void Validate()
        {
            SetError(nameof(MeasuringRange), MeasuringRange < MinimumRange || MeasuringRange > MaximumRange, _errorMessages.ConductivityRangeOutOfBounds);
        }

        protected override void ResetAttributes()
        {
            // Goes through the setter, so once loaded this validates and notifies.
            MeasuringRange = _readMeasuringRange;
        }

        protected override void PropertyChangedAllAttributes()
        {
            OnPropertyChanged(nameof(MeasuringRange));
            OnPropertyChanged(nameof(IsDirty));
        }
    }
}
