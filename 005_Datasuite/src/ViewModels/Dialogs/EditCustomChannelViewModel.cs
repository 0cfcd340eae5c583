/*
 * Backs a dialog that edits an ObservableDictionary of channel types together with a device id, a
 * device type and scope flags. The constructor lists every ChannelType value for a picker. The
 * picked value goes into SelectedChannelType, AddChannelCommand puts it into Channels with its
 * name as the value, and RemoveChannelCommand takes a given type out. Channels is assigned from
 * outside and must be set before either command runs, because both methods dereference it. The two
 * scope flags feed the derived IsGlobal, and each flag's setter announces IsGlobal as well.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Datasuite.Annotations;
using Datasuite.ObservableDictionary;
using GalaSoft.MvvmLight.Command;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;

namespace Datasuite.ViewModels.Dialogs
{
    public class EditCustomChannelViewModel : INotifyPropertyChanged
    {
        public EditCustomChannelViewModel()
        {
            // Enum.GetValues returns the members sorted by their underlying value, so the picker
            // shows them in that order. The list is built once and never replaced.
            this.AllChannelTypes = new List<ChannelType>(Enum.GetValues(typeof(ChannelType)).Cast<ChannelType>());
        }
        #region commands

        /// <summary>
        /// The remove channel command.
        /// </summary>
        public ICommand RemoveChannelCommand => new RelayCommand<ChannelType>(this.RemoveChannel);
                                                   
        /// <summary>
        /// The add channel command.
        /// </summary>
        public ICommand AddChannelCommand => new RelayCommand(this.AddChannel);

        #endregion commands

        #region properties

        /// <summary>
        /// The device id
        /// </summary>
        private string deviceId;

        public string DeviceId
        {
            get => this.deviceId;

            set
            {
                if (string.Equals(this.deviceId, value))
                {
                    return;
                }

                this.deviceId = value;
                this.OnPropertyChanged(nameof(DeviceId));
            }
        }

        private DeviceType deviceType;

        public DeviceType DeviceType
        {
            get => this.deviceType;

            set
            {
                if (this.deviceType == value)
                {
                    return;
                }

                this.deviceType = value;
                this.OnPropertyChanged(nameof(DeviceType));
            }
        }

        private ObservableDictionary<ChannelType, string> channels;

        public ObservableDictionary<ChannelType, string> Channels
        {
            get => this.channels;

            set
            {
                if (Equals(this.channels, value))
                {
                    return;
                }
                this.channels = value;
                // Announcing both command names makes bound controls re-read them after the
                // dictionary is swapped for another instance.
                this.OnPropertyChanged(nameof(RemoveChannelCommand));
                this.OnPropertyChanged(nameof(AddChannelCommand));
                this.OnPropertyChanged(nameof(Channels));
            }
        }
        private bool isDeviceSpecific;

        public bool IsDeviceSpecific
        {
            get => this.isDeviceSpecific;

            set
            {
                if (this.isDeviceSpecific == value)
                {
                    return;
                }

                this.isDeviceSpecific = value;
                // IsGlobal derives from both flags, so it is announced too. With both flags false
                // IsGlobal is true, and setting either flag to true turns it false.
                this.OnPropertyChanged(nameof(IsGlobal));
                this.OnPropertyChanged(nameof(IsDeviceSpecific));
            }
        }

        private bool isDeviceTypeSpecific;

        public bool IsDeviceTypeSpecific
        {
            get => this.isDeviceTypeSpecific;

            set
            {
                if (this.isDeviceTypeSpecific == value)
                {
                    return;
                }

                this.isDeviceTypeSpecific = value;
                this.OnPropertyChanged(nameof(IsGlobal));
                this.OnPropertyChanged(nameof(IsDeviceTypeSpecific));
            }
        }

        /// <summary>
        /// For example, IsDeviceSpecific false and IsDeviceTypeSpecific true give false; only both
        /// false give true.
        /// </summary>
        public bool IsGlobal => !this.IsDeviceSpecific && !this.IsDeviceTypeSpecific;

        public List<ChannelType> AllChannelTypes { get; }

        private ChannelType selectedChannelType;
        public ChannelType SelectedChannelType
        {
            get => this.selectedChannelType;

            set
            {
                if (this.selectedChannelType == value)
                {
                    return;
                }

                this.selectedChannelType = value;
                // Announced so that a binding re-reads AddChannelCommand whenever the picked type
                // changes.
                this.OnPropertyChanged(nameof(AddChannelCommand));
                this.OnPropertyChanged(nameof(SelectedChannelType));
            }
        }

        #endregion properties

        #region methods
        /// <summary>
        /// Removing a type that is not in the dictionary does nothing, because of the key check.
        /// </summary>
        private void RemoveChannel(ChannelType channel)
        {
            if (this.Channels.ContainsKey(channel))
            {
                this.Channels.Remove(channel);
            }
        }

        private void AddChannel()
        {
            // A type that is already present is skipped, so its existing value is kept. A new
            // entry stores the enum member's name, from ToString, as its value.
            if (!this.Channels.ContainsKey(this.SelectedChannelType))
            {
                this.Channels.Add(this.SelectedChannelType, this.SelectedChannelType.ToString());
            }
        }
        #endregion

        #region events

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName would supply the calling property's name, but every call in this
            // class passes a name explicitly.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion events
    }
}
