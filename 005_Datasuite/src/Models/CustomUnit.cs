/*
 * Describes a named unit with a short name, a full name, a factor and an offset, and raises
 * PropertyChanged whenever one of these four values actually changes so that bindings can follow
 * edits. Each setter compares against the stored value first, so assigning the same value again is
 * silent.
 */
using System.ComponentModel;
using System.Configuration;
using System.Runtime.CompilerServices;
using Datasuite.Annotations;

namespace Datasuite.Models
{
    /// <summary>
    /// Asks the application settings system to store instances of this type in string form.
    /// </summary>
    [SettingsSerializeAs(SettingsSerializeAs.String)]
    public class CustomUnit : INotifyPropertyChanged
    {
        private string _shortName;
        private string _fullName;
        private double _factor;
        private double _offset;

        /// <summary>
        /// Starts with empty names instead of null, a Factor of 1 and an Offset of 0.
        /// </summary>
        public CustomUnit()
        {
            ShortName = "";
            FullName = "";
            Factor = 1;
            Offset = 0;
        }

        public string ShortName
        {
            get => _shortName;
            set
            {
                if (string.Equals(_shortName, value)) return;
                _shortName = value;
                OnPropertyChanged();
            }
        }

        public string FullName
        {
            get => _fullName;
            set
            {
                if (string.Equals(_fullName, value)) return;
                _fullName = value;
                OnPropertyChanged();
            }
        }

        public double Factor
        {
            get => _factor;
            set
            {
                // Doubles are compared exactly, so 1.0 to 1.0000001 counts as a change, while NaN
                // never equals itself and reassigning NaN raises the event every time.
                if (_factor == value) return;
                _factor = value;
                OnPropertyChanged();
            }
        }

        public double Offset
        {
            get => _offset;
            set
            {
                if (_offset == value) return;
                _offset = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
