using System.ComponentModel;
using System.Windows.Input;

namespace Datasuite.ViewModels
{
    /// <summary>
    /// A form screen with save, reset and back buttons.
    /// </summary>
    public interface IFormButtonsViewModel : IViewModel, INotifyPropertyChanged
    {
        ICommand SaveCommand { get; }
        ICommand ResetCommand { get; }
        ICommand BackCommand { get; }
        bool CanGoBack { get; }
        bool IsDirty { get; }
        bool CanSave { get; }
    }

    public interface IFormViewModel
    {
        void Load();
        void Save();
        void Cancel();
    }
}
