/*
 * Holds a name and an on/off flag that UI bindings can watch; each setter raises PropertyChanged
 * with its own property name, and only when the new value differs from the stored one.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Datasuite.Annotations;

namespace Datasuite.Models.Legend
{
    public class LegendChannel : INotifyPropertyChanged
    {
        private string channelName;
        private bool isActive;

        public LegendChannel(string channelName)
        {
            this.ChannelName = channelName;
            // The field starts false, so this assignment goes through the setter and raises
            // PropertyChanged, but no handler can be attached yet inside the constructor.
            this.IsActive = true;
        }

        public string ChannelName
        {
            get => this.channelName;
            set
            {
                // Ordinal comparison is case-sensitive, so renaming "temp" to "Temp" counts as a
                // change and notifies listeners.
                if (string.Equals(this.channelName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.channelName = value;
                this.OnPropertyChanged();
            }
        }

        public bool IsActive
        {
            get => this.isActive;
            set
            {
                if (this.isActive == value)
                {
                    return;
                }

                this.isActive = value;
                this.OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
