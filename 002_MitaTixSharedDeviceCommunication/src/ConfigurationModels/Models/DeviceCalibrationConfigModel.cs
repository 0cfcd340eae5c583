/*
 * Edits the calibration of the device's slot channels. Load reads offset, gain and manometer zero
 * per channel into read records, and Channels holds editable copies of them. IsDirty and Save
 * compare the copies with the read records pairwise by position within a tolerance, so only
 * changed fields are written. SetToZero and ResetToFactorySettings act on the device and then
 * reload, discarding unsaved edits. UpdateCalibrationValues fills in live readings and is
 * independent of Save.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Microsoft.Extensions.Logging;
using MitaTix.Shared.DeviceCommunication.Calibration;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.Protocol;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.WaterCalculation.Calibration;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models
{
    /// <summary>
    /// Edits offset, gain and manometer zero of each calibratable channel and shows its current
    /// value. Gains must lie between MinimumGain and MaximumGain.
    /// </summary>
    public class DeviceCalibrationConfigModel : ConfigModel
    {
        /// <summary>
        /// Bounds are inclusive: 0.5 and 1.5 pass, while 0.49 fails.
        /// </summary>
        public const double MinimumGain = 0.5;
        public const double MaximumGain = 1.5;

        /// <summary>
        /// Differences up to 1e-6 count as equal, so a read gain of 1.0 and an edited gain of
        /// 1.0000005 is neither dirty nor written.
        /// </summary>
        private const double ComparisonTolerance = 0.000001;

        private readonly IDeviceCalibration _deviceCalibration;
        private readonly IChannelProvider _channelProvider;
        private readonly ICalibrationCalculator _calibrationCalculator;
        private readonly IValidationErrorMessages _errorMessages;

        /// <summary>
        /// Holds the values from the last Load; they are compared against but never edited.
        /// </summary>
        private ChannelCalibration[] _readChannels = new ChannelCalibration[0];
        /// <summary>
        /// Every available channel in device order, including those without calibration; used to
        /// index the value arrays.
        /// </summary>
        private ChannelType[] _deviceChannels = new ChannelType[0];

        public DeviceCalibrationConfigModel(ILogger logger, IDevice device, IDeviceCalibration deviceCalibration, IChannelProvider channelProvider,
            ICalibrationCalculator calibrationCalculator, IValidationErrorMessages errorMessages)
            : base(logger, device)
        {
            _deviceCalibration = deviceCalibration;
            _channelProvider = channelProvider;
            _calibrationCalculator = calibrationCalculator;
            _errorMessages = errorMessages;
        }

        public ObservableCollection<ChannelCalibration> Channels { get; private set; }

        /// <summary>
        /// Zip pairs by position, which holds because Channels is built from _readChannels in the
        /// same order. HasLoaded is tested first because Channels is null before Load.
        /// </summary>
        public override bool IsDirty => HasLoaded && Channels.Zip(_readChannels, (x, y) =>
            Math.Abs(x.Offset - y.Offset) > ComparisonTolerance || Math.Abs(x.Gain - y.Gain) > ComparisonTolerance ||
            Math.Abs(x.Zero - y.Zero) > ComparisonTolerance).Any(x => x);

        /// <summary>
        /// Reads the current channel values into the channels (called periodically); the values
        /// run parallel to the device's channel list read at Load.
        /// </summary>
        public void UpdateCalibrationValues()
        {
            // The provider re-reads the channel list, and a channel's value is found by its index
            // in the list read at Load. For example, with [P, T, ConTc, ConRaw], T takes
            // values[1].
            var values = _channelProvider.ReadValuesOfPhysicalChannels(Device);
            // Before Load, Channels is null and nothing is updated.
            foreach (var channel in Channels ?? Enumerable.Empty<ChannelCalibration>())
                channel.Value = values[Array.IndexOf(_deviceChannels, channel.Channel)];
        }

        /// <summary>
        /// Sets every channel with a manometer zero to zero and reads the calibration again.
        /// </summary>
        public void SetToZero()
        {
            // Needs a prior Load, since Channels is null until then. Only pressure channels get a
            // key zero.
            foreach (var channel in Channels.Where(x => x.HasManometerZero))
                _deviceCalibration.SetKeyZero(Device, channel.Channel);
            // Reloading replaces the edited copies with the new device values.
            Load();
        }

        public void ResetToFactorySettings()
        {
            // Writes offset 0, gain 1 and zero 0 for every available channel; the reload then
            // shows them.
            _deviceCalibration.ResetCalibration(Device);
            Load();
        }

        protected override void ReadAttributesFromDevice()
        {
            _deviceChannels = _channelProvider.ReadAvailableChannelsFromDevice(Device);
            // Only channels in ChannelSlots are read here, at three device reads each. A channel
            // with no ChannelInfo gets no manometer zero, and Value stays 0 until
            // UpdateCalibrationValues runs.
            _readChannels = _deviceChannels.Where(x => GarvizaProtocol.ChannelSlots.Contains(x))
                .Select(x => new ChannelCalibration
                {
                    Channel = x,
                    HasManometerZero = ChannelInfo.GetChannelInfo((int)x)?.UnitType == UnitType.Pressure,
                    Offset = _deviceCalibration.ReadOffset(Device, x),
                    Gain = _deviceCalibration.ReadGain(Device, x),
                    Zero = _deviceCalibration.ReadManometerZero(Device, x)
                }).ToArray();
        }

        protected override void SaveChangedAttributesToDevice()
        {
            foreach (var pair in Channels.Zip(_readChannels, (x, y) => new { Edited = x, Read = y }))
            {
                // Each field is written only when it differs from the read value by more than the
                // tolerance.
                if (Math.Abs(pair.Edited.Offset - pair.Read.Offset) > ComparisonTolerance)
                    _deviceCalibration.WriteOffset(Device, pair.Edited.Offset, pair.Edited.Channel);
                if (Math.Abs(pair.Edited.Gain - pair.Read.Gain) > ComparisonTolerance)
                    _deviceCalibration.WriteGain(Device, pair.Edited.Gain, pair.Edited.Channel);
                if (Math.Abs(pair.Edited.Zero - pair.Read.Zero) > ComparisonTolerance)
                    _deviceCalibration.WriteManometerZero(Device, pair.Edited.Zero, pair.Edited.Channel);
            }
        }

        protected override void Validate()
        {
            // One error under the key Gain covers all channels, so gains 1.0 and 1.6 give the
            // error without marking which channel. With no channels there is no error.
            SetError(nameof(ChannelCalibration.Gain), Channels != null && Channels.Any(x => x.Gain < MinimumGain || x.Gain > MaximumGain),
                _errorMessages.GainMustBeBetween);
        }

        protected override void ResetAttributes()
        {
            // Copies keep edits from reaching _readChannels.
            Channels = new ObservableCollection<ChannelCalibration>(_readChannels.Select(x => x.Copy()));
            // Any channel change, even a live Value update, re-notifies IsDirty, which also
            // revalidates once loaded.
            foreach (var channel in Channels)
                channel.PropertyChanged += (sender, args) => OnPropertyChanged(nameof(IsDirty));
        }

        protected override void PropertyChangedAllAttributes()
        {
            // ResetAttributes replaces Channels rather than changing it, and its setter raises
            // nothing, so bindings learn of the new collection here.
            OnPropertyChanged(nameof(Channels));
            OnPropertyChanged(nameof(IsDirty));
        }

        /// <summary>
        /// The calibration of one channel.
        /// </summary>
        public class ChannelCalibration : INotifyPropertyChanged
        {
            private double _offset;
            private double _gain;
            private double _zero;
            private double _value;

            public ChannelType Channel { get; set; }

            public bool HasManometerZero { get; set; }

            public double Offset
            {
                get => _offset;
                set => Set(ref _offset, value, nameof(Offset));
            }

            public double Gain
            {
                get => _gain;
                set => Set(ref _gain, value, nameof(Gain));
            }

            public double Zero
            {
                get => _zero;
                set => Set(ref _zero, value, nameof(Zero));
            }

            /// <summary>The current value of the channel (base unit).</summary>
            public double Value
            {
                get => _value;
                set => Set(ref _value, value, nameof(Value));
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Subscribers are not copied, so the copy starts with none.
            /// </summary>
            public ChannelCalibration Copy() => new ChannelCalibration
            {
                Channel = Channel, HasManometerZero = HasManometerZero, Offset = Offset, Gain = Gain, Zero = Zero, Value = Value
            };

            /// <summary>
            /// Raises PropertyChanged on every set, even when the value is unchanged.
            /// </summary>
            private void Set(ref double field, double value, string propertyName)
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
