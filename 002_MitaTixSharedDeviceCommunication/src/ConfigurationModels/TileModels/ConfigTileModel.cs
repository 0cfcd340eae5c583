using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MitaTix.Shared.Entities.Device;

namespace MitaTix.Shared.DeviceCommunication.ConfigurationModels.TileModels
{
    /// <summary>
    /// A tile of the device programming page: Load reads a summary of its settings from the device
    /// (on the caller's thread), Navigate opens the tile's configuration page once loaded.
    /// </summary>
    public abstract class ConfigTileModel : IConfigTileModel
    {
        private bool _hasLoaded;
        private bool _hasLoadingError;

        protected ConfigTileModel(ICommand navigate, IDevice device)
        {
            Navigate = navigate;
            Device = device;
        }

        public IDevice Device { get; }

        public ICommand Navigate { get; }

        public bool CanNavigate => HasLoaded && !HasLoadingError;

        public bool HasLoaded
        {
            get => _hasLoaded;
            private set
            {
                _hasLoaded = value;
                OnPropertyChanged(nameof(HasLoaded));
                OnPropertyChanged(nameof(CanNavigate));
            }
        }

        public bool HasLoadingError
        {
            get => _hasLoadingError;
            private set
            {
                _hasLoadingError = value;
                OnPropertyChanged(nameof(HasLoadingError));
                OnPropertyChanged(nameof(CanNavigate));
            }
        }

        public event EventHandler Loaded;
        public event PropertyChangedEventHandler PropertyChanged;

        public Task Load()
        {
            try
            {
                ReadSummary();
            }
            catch (Exception)
            {
                HasLoadingError = true;
                throw;
            }

            HasLoaded = true;
            // One change for all the values the tile read.
            OnPropertyChanged(string.Empty);
            Loaded?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(0);
        }

        public virtual void PrepareReload()
        {
            HasLoaded = false;
            HasLoadingError = false;
        }

        /// <summary>
        /// Reads the values the tile shows; Load raises their change.
        /// </summary>
        protected abstract void ReadSummary();

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
