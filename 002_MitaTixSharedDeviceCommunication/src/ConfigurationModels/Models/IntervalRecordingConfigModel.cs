/*
 * Edits a device's primary and secondary recording intervals and the number of measurements
 * averaged for the secondary one. ReadAttributesFromDevice stores the device values in _read*
 * fields and notes whether some other event is active. ResetAttributes copies those values into
 * the editable properties. Validate fills per-property error lists, and
 * SaveChangedAttributesToDevice writes the active flags and then the values of the active
 * intervals, refusing a secondary interval while another event runs. Turning an interval off
 * restores its values from the snapshot. Primary values go through IRecordingConfiguration, while
 * the secondary interval and average count go through IEventRecordingConfiguration.
 */
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.DeviceCommunication.Exceptions;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.EventTrigger;
using Microsoft.Extensions.Logging;
using System;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.Models
{
    public class IntervalRecordingConfigModel : ConfigModel
    {
        private readonly IRecordingConfiguration _recordingConfiguration;
        private readonly IEventRecordingConfiguration _eventRecording;
        private readonly IValidationErrorMessages _errorMessages;

        /// <summary>
        /// Each editable field is paired with a _read* field from the last device read;
        /// ResetPrimary and ResetSecondary restore from these and IsDirty compares against them.
        /// </summary>
        private TimeSpan _primaryInterval;
        private TimeSpan _readPrimaryInterval;
        private bool _primaryIntervalActive;
        private bool _readPrimaryIntervalActive;
        private TimeSpan _secondaryInterval;
        private TimeSpan _readSecondaryInterval;
        private bool _secondaryIntervalActive;
        private bool _readSecondaryIntervalActive;
        private int _secondaryIntervalMeasurementsForAverage;
        private int _readSecondaryIntervalMeasurementsForAverage;

        public IntervalRecordingConfigModel(ILogger logger, IRecordingConfiguration recordingConfiguration, IEventRecordingConfiguration eventRecording, IValidationErrorMessages errorMessages)
            : base(logger)
        {
            _recordingConfiguration = recordingConfiguration;
            _eventRecording = eventRecording;
            _errorMessages = errorMessages;
        }

        public IntervalRecordingConfigModel(ILogger logger, IDevice device, IRecordingConfiguration recordingConfiguration, IEventRecordingConfiguration eventRecording, IValidationErrorMessages errorMessages)
        : base(logger, device)
        {
            _recordingConfiguration = recordingConfiguration;
            _eventRecording = eventRecording;
            _errorMessages = errorMessages;
        }

        /// <summary>
        /// True when the device has an event other than NoRecording or Interval; this blocks the
        /// secondary interval in both Validate and Save.
        /// </summary>
        private bool OtherEventActive { get; set; }

        public TimeSpan PrimaryInterval
        {
            get { return _primaryInterval; }
            set
            {
                _primaryInterval = value;
                OnPropertyChanged("PrimaryInterval");
            }
        }

        public bool PrimaryIntervalActive
        {
            get { return _primaryIntervalActive; }
            set
            {
                _primaryIntervalActive = value;
                OnPropertyChanged("PrimaryIntervalActive");
                // Turning the interval off restores the read value, so an off interval keeps only
                // its flag as a possible change; turning it on leaves the value as it is.
                if (!_primaryIntervalActive)
                {
                    ResetPrimary();
                }
            }
        }

        public TimeSpan SecondaryInterval
        {
            get { return _secondaryInterval; }
            set
            {
                _secondaryInterval = value;
                OnPropertyChanged("SecondaryInterval");
            }
        }

        public bool SecondaryIntervalActive
        {
            get { return _secondaryIntervalActive; }
            set
            {
                _secondaryIntervalActive = value;
                OnPropertyChanged("SecondaryIntervalActive");
                // Turning the interval off restores both the secondary interval and the average
                // count to their read values.
                if (!_secondaryIntervalActive)
                {
                    ResetSecondary();
                }
            }
        }

        public int SecondaryIntervalMeasurementsForAverage
        {
            get { return _secondaryIntervalMeasurementsForAverage; }
            set
            {
                _secondaryIntervalMeasurementsForAverage = value;
                OnPropertyChanged("SecondaryIntervalMeasurementsForAverage");
            }
        }

        public override bool IsDirty
        {
            get
            {
                // Example: the user turns an inactive primary interval on, edits it, then turns it
                // off again; the value is restored and the flag matches, so the model is clean.
                return HasLoaded &&
                       (_readPrimaryInterval != PrimaryInterval || _readSecondaryInterval != SecondaryInterval ||
                        _readPrimaryIntervalActive != PrimaryIntervalActive || _readSecondaryIntervalActive != SecondaryIntervalActive ||
                        _readSecondaryIntervalMeasurementsForAverage != SecondaryIntervalMeasurementsForAverage);
            }
        }


        protected override void ReadAttributesFromDevice()
        {
            _readPrimaryIntervalActive = _recordingConfiguration.PrimaryIntervalActive(Device);
            _readSecondaryIntervalActive = _recordingConfiguration.SecondaryIntervalActive(Device);
            _readPrimaryInterval = _recordingConfiguration.ReadMeasurementInterval(Device);
            // The secondary interval and its average count come from the event-recording
            // interface, not the recording one.
            _readSecondaryInterval = _eventRecording.ReadEventTriggeredInterval(Device);
            _readSecondaryIntervalMeasurementsForAverage = _eventRecording.ReadMeasurementAmountForAverage(Device);

            var otherEvent = _eventRecording.ReadActiveEvent(Device);
            // Interval itself is excluded, since the secondary interval is what sets it.
            OtherEventActive = otherEvent != RecordingEvent.NoRecording &&
                               otherEvent != RecordingEvent.Interval;
        }

        protected override void SaveChangedAttributesToDevice()
        {
            // Throws before any write, so the device is not left half-updated; Validate reports
            // the same condition earlier.
            if (SecondaryIntervalActive && OtherEventActive)
                throw new InvalidDeviceOperationException("Secondary interval cannot be activated while an event is active");

            // Both flags are always written; interval values are written only for the active
            // intervals, so an inactive interval keeps the device's value.
            _recordingConfiguration.WritePrimaryIntervalStatus(Device, PrimaryIntervalActive);
            _recordingConfiguration.WriteSecondaryIntervalStatus(Device, SecondaryIntervalActive);

            if (PrimaryIntervalActive)
            {
                _recordingConfiguration.WriteMeasurementInterval(Device, PrimaryInterval);
            }

            if (SecondaryIntervalActive && !OtherEventActive)
            {
                _eventRecording.WriteEventTriggeredInterval(Device, SecondaryInterval);
                _eventRecording.WriteMeasurementAmountForAverage(Device, SecondaryIntervalMeasurementsForAverage);
            }
        }

        protected override void Validate()
        {
            // Each error list is reused, cleared, stored back and announced, even when empty, so
            // that fixed errors disappear.
            var secondaryIntervalMeasurementErrors = ValidationErrors.TryGetValue("SecondaryIntervalMeasurementsForAverage", out var errors) ? errors : new System.Collections.Generic.List<string>();
            secondaryIntervalMeasurementErrors.Clear();

            if (SecondaryIntervalActive)
            {
                // Accepts 1 to 255; 0 and 256 both fail.
                if (SecondaryIntervalMeasurementsForAverage < 1 || SecondaryIntervalMeasurementsForAverage > 255)
                    secondaryIntervalMeasurementErrors.Add(_errorMessages.MeasurementsForAverageBetween1And255);

                // The count may not exceed the interval in seconds: a 30 s interval allows 30 but
                // not 40, and an out-of-range count can trigger both errors.
                if (SecondaryIntervalMeasurementsForAverage > SecondaryInterval.TotalSeconds)
                    secondaryIntervalMeasurementErrors.Add(_errorMessages.MeasurementsForAverageMustBeSmallerThanInterval);
            }

            ValidationErrors["SecondaryIntervalMeasurementsForAverage"] = secondaryIntervalMeasurementErrors;
            RaiseErrorsChanged("SecondaryIntervalMeasurementsForAverage");


            var primaryIntervalErrors = ValidationErrors.TryGetValue("PrimaryInterval", out errors) ? errors : new System.Collections.Generic.List<string>();
            primaryIntervalErrors.Clear();

            // Checked only while the primary interval is active; an inactive one keeps the
            // device's value, which is not written.
            if (PrimaryIntervalActive && PrimaryInterval.TotalSeconds <= 0)
                primaryIntervalErrors.Add(_errorMessages.IntervalMustBeBiggerThanZero);

            ValidationErrors["PrimaryInterval"] = primaryIntervalErrors;
            RaiseErrorsChanged("PrimaryInterval");


            var secondaryIntervalErrors = ValidationErrors.TryGetValue("SecondaryInterval", out errors) ? errors : new System.Collections.Generic.List<string>();
            secondaryIntervalErrors.Clear();
            if (SecondaryIntervalActive)
            {
                if (SecondaryInterval.TotalSeconds <= 0)
                    secondaryIntervalErrors.Add(_errorMessages.IntervalMustBeBiggerThanZero);

                // 65535 seconds is 18 h 12 min 15 s.
                if (SecondaryInterval.TotalSeconds > 65535)
                    secondaryIntervalErrors.Add(_errorMessages.IntervalMustBeShorterThan);
            }

            ValidationErrors["SecondaryInterval"] = secondaryIntervalErrors;
            RaiseErrorsChanged("SecondaryInterval");

            var secondaryIntervalActiveErrors = ValidationErrors.TryGetValue("SecondaryIntervalActive", out errors) ? errors : new System.Collections.Generic.List<string>();
            secondaryIntervalActiveErrors.Clear();

            // Mirrors the check in Save so that the user sees it before saving.
            if (SecondaryIntervalActive && OtherEventActive)
                secondaryIntervalActiveErrors.Add(_errorMessages.SecondaryIntervalCantBeActivatedWhileEventActive);

            ValidationErrors["SecondaryIntervalActive"] = secondaryIntervalActiveErrors;
            RaiseErrorsChanged("SecondaryIntervalActive");
        }

        protected override void ResetAttributes()
        {
            // Setting the flags may already reset values when a flag is false; the explicit resets
            // that follow also restore the values of active intervals. Requires a prior read.
            PrimaryIntervalActive = _readPrimaryIntervalActive;
            SecondaryIntervalActive = _readSecondaryIntervalActive;
            ResetPrimary();
            ResetSecondary();
        }

        protected override void PropertyChangedAllAttributes()
        {
            OnPropertyChanged("PrimaryInterval");
            OnPropertyChanged("SecondaryInterval");
            OnPropertyChanged("PrimaryIntervalActive");
            OnPropertyChanged("SecondaryIntervalActive");
            OnPropertyChanged("SecondaryIntervalMeasurementsForAverage");
            OnPropertyChanged("IsDirty");
        }

        private void ResetPrimary()
        {
            PrimaryInterval = _readPrimaryInterval;
        }

        private void ResetSecondary()
        {
            SecondaryInterval = _readSecondaryInterval;
            SecondaryIntervalMeasurementsForAverage = _readSecondaryIntervalMeasurementsForAverage;
        }
    }
}
