/*
 * Exposes tool actions as bindable commands: dialogs shown in the root dialog host, external
 * processes, file import through an injected import service, and starting demo mode.
 * IsDeviceConnectedAndSupported follows the device currently selected in ConnectedDevices. The
 * constructor keeps it in step by subscribing to that object's SelectedDeviceChanged event.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using MitaTix.Shared.Entities.Device;
using MaterialDesignThemes.Wpf;
using Datasuite.ViewModels.Dialogs;
using Datasuite.Services;
using Datasuite.Views.Dialogs;
using DialogResult = System.Windows.Forms.DialogResult;
using FileDialog = System.Windows.Forms.FileDialog;

namespace Datasuite.Models
{
    public class ToolsCollection : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Every command getter creates a new RelayCommand on each read.
        /// </summary>
        public ICommand OpenReadMemoryToolCommand
        {
            get { return new RelayCommand(OpenReadMemoryTool); }
        }

        public ICommand OpenDeviceManagerCommand
        {
            get { return new RelayCommand(OpenDeviceManager); }
        }

        public ICommand SendLogFilesCommand
        {
            get { return new RelayCommand(SendLogFiles); }
        }

        public ICommand OpenRemoteDesktopCommand
        {
            get { return new RelayCommand(OpenRemoteDesktop); }
        }

        public ICommand ImportRecordCommand
        {
            get { return new RelayCommand(ImportRecord); }
        }

        public ICommand ActivateDemoModeCommand
        {
            get { return new RelayCommand(ActivateDemoMode); }
        }

        /// <summary>
        /// The setter is private and raises an event only when the value actually changes.
        /// </summary>
        public bool IsDeviceConnectedAndSupported
        {
            get => _isDeviceConnectedAndSupported;
            private set
            {
                if (_isDeviceConnectedAndSupported == value)
                {
                    return;
                }

                _isDeviceConnectedAndSupported = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsDeviceConnectedAndSupported)));
            }
        }

        #endregion

        #region Constructors

        public ToolsCollection(IImportService importService)
        {
            _importService = importService;
            // The backing field is already false, so no event fires here; the value stays false
            // until the first device-change event.
            IsDeviceConnectedAndSupported = false;

            // The ConnectedDevices singleton holds a reference to this object through the handler;
            // this class never unsubscribes.
            ConnectedDevices.Instance.SelectedDeviceChanged += HandleSelectedDeviceChange;
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private static async void OpenReadMemoryTool()
        {
            var view = new ReadMemoryDialog
            {
                DataContext = new ReadMemoryDialogViewModel(),
            };

            // async void: the command returns at once, and the await only resumes after the dialog
            // closes.
            await DialogHost.Show(view, Globals.RootDialog);
        }

        private static void OpenDeviceManager()
        {
            // Starts whatever process the global command string names.
            Process.Start(Globals.DeviceManagerCommand);
        }

        private static async void SendLogFiles()
        {
            var view = new SendLogfilesDialog()
            {
                DataContext = new SendLogfilesViewModel()
            };

            await DialogHost.Show(view, Globals.RootDialog);
        }

        private static void OpenRemoteDesktop()
        {
            // Opens a fixed support web page with the system's default handler for the address.
            Process.Start("http://www.vendor-support.example/swupdate/MISC/RemoteSupport.html");
        }

        private void HandleSelectedDeviceChange(object sender, EventArgs e)
        {
            // A null singleton or no selected device gives false.
            IsDeviceConnectedAndSupported = ConnectedDevices.Instance?.SelectedDevice?.IsSupported ?? false;
        }

        private void ImportRecord()
        {
            // With CheckFileExists off, the dialog accepts file names that do not exist; several
            // files can be picked at once.
            var fileDialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = Globals.GarvizaFilesFilter,
                CheckFileExists = false,
            };

            DialogResult result = fileDialog.ShowDialog();

            if (result == DialogResult.OK)
            {
                // Only OK passes the chosen names on; cancelling does nothing.
                _importService.ImportDX5FilesWithDialog(fileDialog.FileNames);
            }
        }

        private async void ActivateDemoMode()
        {
            var view = new StartDemoModeDialog();

            // The closing handler runs as the dialog closes, before the await resumes.
            await DialogHost.Show(view, Globals.RootDialog, ActivateDemoModeClosed);
        }

        private void ActivateDemoModeClosed(object sender, DialogClosingEventArgs eventargs)
        {
            // The close parameter is cast to bool, so the dialog must close with a bool; false
            // means the user declined.
            if ((bool)eventargs.Parameter == false)
            {
                return;
            }

            // Switches the shared device list into demo mode for one fixed device type.
            ConnectedDevices.Instance.ActivateDemoMode(DeviceType.LeoRecord);
        }

        #endregion

        #region Fields

        private readonly IImportService _importService;
        private bool _isDeviceConnectedAndSupported;

        #endregion // Fields
    }
}
