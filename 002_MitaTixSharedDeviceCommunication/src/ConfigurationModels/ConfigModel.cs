/*
 * Base class for device configuration pages. Subclasses keep the values read from the device apart
 * from the edited ones and fill in five hooks. Load runs read, reset, validate and notify in that
 * order; Save validates and then writes; Reset restores the read values. Once HasLoaded is true,
 * property notifications run validation, so errors follow each edit. Failures in Load and Save are
 * flagged, logged as warnings and rethrown, and Loaded or Saved is raised only on success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Extensions.Logging;
using MitaTix.Shared.DeviceCommunication.Exceptions;
using MitaTix.Shared.Entities.ClassTypes;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels
{
    /// <summary>
    /// A device configuration page: Load reads the device values and resets the edited values to
    /// them, Save validates and writes the changes, Reset goes back to the read values. Once
    /// loaded, every property change validates again, so HasErrors follows the edits.
    /// </summary>
    public abstract class ConfigModel : ValidationBase, IConfigModel
    {
        private readonly ILogger _logger;
        private bool _hasLoaded;
        private bool _isSaving;

        protected ConfigModel(ILogger logger)
        {
            _logger = logger;
        }

        protected ConfigModel(ILogger logger, IDevice device) : this(logger)
        {
            Device = device;
        }

        public IDevice Device { get; set; }

        public abstract bool IsDirty { get; }

        public bool HasLoaded
        {
            get => _hasLoaded;
            private set
            {
                _hasLoaded = value;
                OnPropertyChanged(nameof(HasLoaded));
            }
        }

        public bool HasLoadingError { get; private set; }

        public bool IsSaving
        {
            get => _isSaving;
            private set
            {
                _isSaving = value;
                OnPropertyChanged(nameof(IsSaving));
            }
        }

        public bool HasSavingError { get; private set; }

        public event EventHandler Loaded;
        public event EventHandler Saved;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// HasLoaded is set before Validate because its setter's notification also validates. On a
        /// reload HasLoaded is already true, so each property set by ResetAttributes validates too.
        /// HasLoaded is never cleared, so a failed reload leaves it true.
        /// </summary>
        public void Load()
        {
            HasLoadingError = false;
            try
            {
                ReadAttributesFromDevice();
                ResetAttributes();
                HasLoaded = true;
                Validate();
                PropertyChangedAllAttributes();
            }
            catch (Exception ex)
            {
                HasLoadingError = true;
                _logger.LogWarning(ex, "Loading the configuration from the device failed");
                throw;
            }

            Loaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Throws InvalidValidationException, naming the first invalid property, before anything
        /// is written.
        /// </summary>
        public void Save()
        {
            Validate();
            // When no property has errors, FirstOrDefault yields the default pair, whose Key is
            // null, and saving goes on.
            var invalid = ValidationErrors.FirstOrDefault(x => x.Value != null && x.Value.Count > 0);
            if (invalid.Key != null)
                throw new InvalidValidationException(invalid.Key);

            HasSavingError = false;
            IsSaving = true;
            try
            {
                // IsSaving is true only while writing and is cleared in finally, also on failure.
                // The read values are not refreshed here, so IsDirty still compares against the
                // last Load.
                SaveChangedAttributesToDevice();
            }
            catch (Exception ex)
            {
                HasSavingError = true;
                _logger.LogWarning(ex, "Saving the configuration to the device failed");
                throw;
            }
            finally
            {
                IsSaving = false;
            }

            Saved?.Invoke(this, EventArgs.Empty);
        }

        public void Reset()
        {
            ResetAttributes();
            Validate();
            PropertyChangedAllAttributes();
        }

        /// <summary>
        /// Routes ValidationBase's hook to the subclass's Validate.
        /// </summary>
        protected override void ValidateAttributes() => Validate();

        protected void OnPropertyChanged(string propertyName)
        {
            // Validation runs before the notification so handlers see the updated errors. Before
            // the first Load, edits are not validated.
            if (HasLoaded)
                Validate();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Sets the one error of a property, or clears its errors.</summary>
        protected void SetError(string propertyName, bool invalid, string message)
        {
            // Each property keeps at most one message; a valid property gets an empty list rather
            // than losing its key.
            ValidationErrors[propertyName] = invalid ? new List<string> { message } : new List<string>();
            RaiseErrorsChanged(propertyName);
        }

        /// <summary>
        /// Load calls these hooks in the order read, reset, validate, notify; Reset skips the read.
        /// </summary>
        protected abstract void ReadAttributesFromDevice();

        protected abstract void SaveChangedAttributesToDevice();

        protected abstract void Validate();

        protected abstract void ResetAttributes();

        protected abstract void PropertyChangedAllAttributes();
    }
}
