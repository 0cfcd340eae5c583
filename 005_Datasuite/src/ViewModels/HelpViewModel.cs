/*
 * Supplies the data for a help screen: a resource title, the running assembly's version, and
 * commands that open the Globals support target or go to the start or release-notes view through
 * the injected navigation service. Commands and the version string are built anew on each read,
 * and both navigation hooks are empty.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;
using JetBrains.Annotations;
using Datasuite.Views.Navigation;
using Datasuite.Models;
using GalaSoft.MvvmLight.CommandWpf;
using Datasuite.Properties;

namespace Datasuite.ViewModels
{
    public class HelpViewModel : IViewModel, INotifyPropertyChanged
    {

        private readonly IViewNavigationService _navigationService;

        public HelpViewModel(IViewNavigationService navigationService)
        {
            _navigationService = navigationService;
            // Called from the constructor as well as by navigation; the method is empty, so the
            // call has no effect.
            NavigatedTo();
        }

        public string Title =>  Resources.Title_Help;
        public ViewModelType ViewModelType => ViewModelType.Other;

        public ICommand MailCommand
        {
            // Each read of a command property returns a new RelayCommand with no CanExecute check,
            // so the command is always enabled.
            get { return new RelayCommand(WriteMail); }
        }

        public ICommand NavigateToStartCommand
        {
            get { return new RelayCommand(NavigateToStart); }
        }

        public ICommand NavigateToReleaseNotesCommand
        {
            get { return new RelayCommand(NavigateToReleaseNotes); }
        }

        public string Version 
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        private void NavigateToStart()
        {
            _navigationService.NavigateTo(ViewTypes.Start);
        }

        private void NavigateToReleaseNotes()
        {
            _navigationService.NavigateTo(ViewTypes.ReleaseNotes);
        }

        public void NavigatedTo()
        {

        }

        public void NavigatedFrom()
        {

        }

        private void WriteMail()
        {
            // Passes the Globals constant to Process.Start, which leaves the shell to open it with
            // whatever handler is registered for it.
            Process.Start(Globals.MailToKolibriSupport);
        }

        #region INotifyPropertyChanged implementation

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises the <see cref="PropertyChanged"/> event.</summary>
        /// <param name="eventArgs">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
