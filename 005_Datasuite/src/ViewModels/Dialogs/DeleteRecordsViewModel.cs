/*
 * Holds the records a delete dialog shows, plus a flag that tells a single record from a list, and
 * raises each change through PropertyChanged for binding.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Datasuite.Annotations;
using Datasuite.Models.DataRecord;

namespace Datasuite.ViewModels.Dialogs
{
   public class DeleteRecordsViewModel : INotifyPropertyChanged
   {
      private ObservableCollection<DataRecord> _records;
      private bool _isSingleRecord;

      public DeleteRecordsViewModel()
      {
         // The parameterless form starts with no records yet still counts as a single record.
         Records = new ObservableCollection<DataRecord>();
         IsSingleRecord = true;
      }

      public DeleteRecordsViewModel(DataRecord records)
      {
         Records = new ObservableCollection<DataRecord>(){records};
         IsSingleRecord = true;
      }

      public DeleteRecordsViewModel(IEnumerable<DataRecord> records)
      {
         // Copies the sequence into a new collection and sets IsSingleRecord to false even when
         // only one record is passed. The flag therefore reflects which constructor was used, not
         // the count.
         Records = new ObservableCollection<DataRecord>(records);
         IsSingleRecord = false;
      }

      public ObservableCollection<DataRecord> Records
      {
         get => _records;
         set
         {
            if (Equals(_records, value))
               return;

            _records = value;
            OnPropertyChanged();
         }
      }

      public bool IsSingleRecord
      {
         get => _isSingleRecord;
         set
         {
            // A new instance starts at false, so assigning false then returns without raising a
            // change.
            if (_isSingleRecord == value)
               return;

            _isSingleRecord = value;
            OnPropertyChanged();
         }
      }

      public event PropertyChangedEventHandler PropertyChanged;

      [NotifyPropertyChangedInvocator]
      protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
   }
}
