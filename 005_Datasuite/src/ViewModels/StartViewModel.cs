/*
 * Backs the start page. It exposes a fixed title, the assembly version, and the supported device
 * and converter name lists from Globals. Its one command asks the injected navigation service to
 * show the release-notes view.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Input;
using Datasuite.Models;
using Datasuite.Views.Navigation;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using NLog;

namespace Datasuite.ViewModels
{
    public class StartViewModel : IViewModel, INotifyPropertyChanged
    {
        private readonly IViewNavigationService _navigationService;

        public StartViewModel(IViewNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public string Title => "Start KOLIBRI";

        /// <summary>
        /// Unlike ReleaseNotesViewModel, this returns only the bare dotted version string, with no
        /// surrounding text.
        /// </summary>
        public string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public ViewModelType ViewModelType => ViewModelType.Other;

        /// <summary>
        /// Returns whatever list Globals holds at the time of each read.
        /// </summary>
        public List<string> SupportedDevices =>Globals.SupportedDevicesList;

        public List<string> SupportedConverters => Globals.SupportedConverterList;

        /// <summary>
        /// A new RelayCommand is created each time the property is read.
        /// </summary>
        public ICommand NavigateToReleaseNotesCommand => new RelayCommand(NavigateToReleaseNotes);

        private void NavigateToStart()
        {
            _navigationService.NavigateTo(ViewTypes.Start);
        }

        private void NavigateToReleaseNotes()
        {
            // The target view type is resolved by the navigation service.
            _navigationService.NavigateTo(ViewTypes.ReleaseNotes);
        }

        public void NavigatedTo()
        {
        }

        public void NavigatedFrom()
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
