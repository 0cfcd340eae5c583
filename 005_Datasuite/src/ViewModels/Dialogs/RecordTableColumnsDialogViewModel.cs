/*
 * Wraps a MeasurementTableOrganizer for a dialog about record table columns. It raises
 * PropertyChanged when the organizer instance is replaced.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Datasuite.Models;

namespace Datasuite.ViewModels.Dialogs
{
    public class RecordTableColumnsDialogViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Without an argument the dialog gets a new organizer. The other constructor lets the
        /// caller supply the organizer to show.
        /// </summary>
        public RecordTableColumnsDialogViewModel()
        {
            this.TableOrganizer = new MeasurementTableOrganizer();
        }

        public RecordTableColumnsDialogViewModel(MeasurementTableOrganizer tableOrganizer)
        {
            this.TableOrganizer = tableOrganizer;
        }

        #region fields
        
        private MeasurementTableOrganizer tableOrganizer;
        #endregion

        #region properties

        public MeasurementTableOrganizer TableOrganizer
        {
            get => this.tableOrganizer;

            set
            {
                // Only assigning a different organizer raises the event. Changes made inside the
                // organizer are not announced from here.
                if (Equals(this.tableOrganizer, value))
                {
                    return;
                }

                this.tableOrganizer = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TableOrganizer)));
            }
        }
        #endregion

        #region events

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Invokes the PropertyChangedEvent
        /// </summary>
        /// <param name="eventArgs">arguments for the event</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
