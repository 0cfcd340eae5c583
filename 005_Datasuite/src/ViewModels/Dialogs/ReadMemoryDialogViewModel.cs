using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Datasuite.Models;
using Datasuite.Services;
using GalaSoft.MvvmLight.Command;
using MitaTix.Shared.DeviceCommunication.ReadMemory;
using NLog;
using Syncfusion.Windows.Shared;
using Clipboard = System.Windows.Forms.Clipboard;
using CommonDialog = System.Windows.Forms.CommonDialog;
using FileDialog = System.Windows.Forms.FileDialog;
using IDataObject = System.Windows.IDataObject;
using MessageBox = System.Windows.Forms.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using OpenFileDialogResult = System.Windows.Forms.DialogResult;

namespace Datasuite.ViewModels.Dialogs
{
    /// <summary>
    /// View model for the read-memory dialog. It reads the selected device's memory, optionally
    /// with its configuration, writes it line by line to SaveFile and can mail the file to the
    /// manufacturer.
    /// </summary>
    public class ReadMemoryDialogViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        // Logger
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IReadMemory _readMemory;

        private string _saveFile;
        private string _identification;

        private bool _isReading;
        private bool _isFinished;
        private bool _includeConfiguration;
        private bool _sendToGarviza;
        private bool _includeLogFiles;
        private bool _sendSuccess;
        private bool _sendError;
        private bool _readError;

        private CancellationTokenSource _cancellationTokenSource;
        private int _progress;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        public ReadMemoryDialogViewModel()
        {
            // Without an injected reader the view model builds its own ReadMemory instance.
            _readMemory = new ReadMemory();
            Initialize();
        }

        /// <summary>
        ///     Constructor with <see cref="IReadMemory"/>.
        /// </summary>
        /// <param name="readMemory"></param>
        public ReadMemoryDialogViewModel(IReadMemory readMemory)
        {
            // Lets a caller supply the reader, so a substitute can be used.
            _readMemory = readMemory;
            Initialize();
        }

        /// <summary>
        ///     Initialize parameters.
        /// </summary>
        public void Initialize()
        {
            // Resets the dialog to its preparation state. The default target is DeviceSnapshot.txt
            // on the desktop, the configuration is included and nothing is mailed.
            SaveFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "DeviceSnapshot.txt");
            // A fresh source, so a token cancelled in an earlier run does not stop the next read.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            IsReading = false;
            IncludeConfiguration = true;
            SendToGarviza = false;
            IncludeLogFiles = false;

            SendSuccess = false;
            SendError = false;
            IsFinished = false;
            ReadError = false;

            // Reader progress is forwarded to Progress so the bound progress display follows the
            // read. Removed first, so a repeated Initialize forwards it once.
            _readMemory.ProgressChanged -= ProgressChanged;
            _readMemory.ProgressChanged += ProgressChanged;
        }

        /// <summary>
        ///     Selected file path.
        /// </summary>
        public string SaveFile
        {
            get
            {
                return _saveFile;
            }
            set
            {
                // Ordinal comparison, so paths that differ only in case still count as a change
                // and are announced.
                if (string.Equals(_saveFile, value, StringComparison.Ordinal))
                    return;

                // Directory and FileName are computed from SaveFile, so the notifications below
                // keep bindings on them in step.
                _saveFile = value;

                /// Inform UI for changes.
                OnPropertyChanged(new PropertyChangedEventArgs("Directory"));
                OnPropertyChanged(new PropertyChangedEventArgs("OpenFileExplorerCommand"));
                OnPropertyChanged(new PropertyChangedEventArgs("FileName"));
                OnPropertyChanged(new PropertyChangedEventArgs("SaveFile"));
            }
        }

        /// <summary>
        ///     Indicates if the dialog is neither reading nor finished.
        /// </summary>
        public bool InPreparation
        {
            // Derived from IsReading and IsFinished. After a read has run, this stays false until
            // Initialize resets IsFinished.
            get { return !IsReading && !IsFinished; }
        }

        /// <summary>
        ///     Indicates if the ViewModel is reading the memory.
        /// </summary>
        public bool IsReading
        {
            get
            {
                return _isReading;
            }
            set
            {
                if (_isReading == value)
                    return;

                // InPreparation depends on this flag, so its change is announced with it.
                _isReading = value;

                /// Inform UI for changes.
                OnPropertyChanged(new PropertyChangedEventArgs("InPreparation"));
                OnPropertyChanged(new PropertyChangedEventArgs("IsReading"));
            }
        }

        /// <summary>
        ///     Indicates if the ViewModel is reading has finished.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                return _isFinished;
            }
            set
            {
                if (_isFinished == value)
                    return;

                // InPreparation depends on this flag too.
                _isFinished = value;

                OnPropertyChanged(new PropertyChangedEventArgs("InPreparation"));
                OnPropertyChanged(new PropertyChangedEventArgs("IsFinished"));
            }
        }

        /// <summary>
        ///     Indicates whether the configuration should be read parallel to the memory.
        /// </summary>
        public bool IncludeConfiguration
        {
            get
            {
                return _includeConfiguration;
            }
            set
            {
                if (_includeConfiguration == value)
                    return;

                _includeConfiguration = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IncludeConfiguration"));
            }
        }

        /// <summary>
        ///     Indicates whether the read memory should be sent to the manufacturer.
        /// </summary>
        public bool SendToGarviza
        {
            get
            {
                return _sendToGarviza;
            }
            set
            {
                if (_sendToGarviza == value)
                    return;

                _sendToGarviza = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SendToGarviza"));
            }
        }

        /// <summary>
        ///     Indicates whether the log files should be included in the sent memory.
        /// </summary>
        public bool IncludeLogFiles
        {
            get
            {
                return _includeLogFiles;
            }
            set
            {
                if (_includeLogFiles == value)
                    return;

                _includeLogFiles = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IncludeLogFiles"));
            }
        }

        /// <summary>
        ///     Indicates whether sending the memory to the manufacturer was successful.
        /// </summary>
        public bool SendSuccess
        {
            get
            {
                return _sendSuccess;
            }
            set
            {
                if (_sendSuccess == value)
                    return;

                _sendSuccess = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SendSuccess"));
            }
        }

        /// <summary>
        ///     Indicates whether sending the memory to the manufacturer resulted in an error.
        /// </summary>
        public bool SendError
        {
            get
            {
                return _sendError;
            }
            set
            {
                if (_sendError == value)
                    return;

                _sendError = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SendError"));
            }
        }

        /// <summary>
        ///     Indicates whether reading the memory from the device resulted in an error
        /// </summary>
        public bool ReadError
        {
            get
            {
                return _readError;
            }
            set
            {
                if (_readError == value)
                    return;

                _readError = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ReadError"));
            }
        }

        /// <summary>
        ///     The identification of the user, sent along with the memory.
        /// </summary>
        public string Identification
        {
            get
            {
                return _identification;
            }
            set
            {
                if (string.Equals(_identification, value, StringComparison.Ordinal))
                    return;

                _identification = value;

                OnPropertyChanged(new PropertyChangedEventArgs("Identification"));
            }
        }

        /// <summary>
        ///     Extracted directory from the save path.
        /// </summary>
        private string Directory
        {
            get
            {
                return Path.GetDirectoryName(SaveFile);
            }
        }

        /// <summary>
        ///     Extracted file name from the save path.
        /// </summary>
        private string FileName
        {
            get
            {
                return Path.GetFileName(SaveFile);
            }
        }


        /// Commands
        // OpenFileExplorer
        public ICommand OpenFileExplorerCommand => new RelayCommand(OpenFileExplorer);

        // ReadMemory
        public ICommand ReadMemoryCommand => new RelayCommand(ReadMemory);

        // CancelReading
        public ICommand CancelReadingCommand => new RelayCommand(CancelReading);

        /// <summary>
        ///     Read progress.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set
            {
                if (_progress == value)
                    return;

                _progress = value;

                // Inform UI for changes.
                OnPropertyChanged(new PropertyChangedEventArgs("Progress"));
            }
        }

        private void ProgressChanged(object sender, int progress)
        {
            Progress = progress;
        }

        /// <summary>
        /// Runs the read on a worker thread so the UI stays responsive. It is async void and is
        /// started only through ReadMemoryCommand.
        /// </summary>
        private async void ReadMemory()
        {
            // Set before the task starts so the dialog leaves its preparation state at once.
            IsReading = true;

            await Task.Factory.StartNew(() =>
            {
                try
                {
                    string[] memory;

                    // The communication handler scope covers only the device access. Writing the
                    // file and mailing happen after it is disposed.
                    using (new CommunicationHandler("ReadMemory"))
                    {
                        if (IncludeConfiguration)
                        {
                            // Both reads get the current token, so CancelReading can stop them.
                            memory = _readMemory.ReadWholeMemoryAndConfiguration(ConnectedDevices.Instance.SelectedDevice,
                                _cancellationTokenSource.Token);
                        }
                        else
                        {
                            memory = _readMemory.ReadWholeMemory(ConnectedDevices.Instance.SelectedDevice,
                                _cancellationTokenSource.Token);
                        }
                    }

                    // Writes one array element per line and overwrites any existing file at
                    // SaveFile.
                    File.WriteAllLines(SaveFile, memory);
                    // Mailing happens only after the file is written, because the mail service is
                    // given SaveFile.
                    if (SendToGarviza)
                    {
                        // send memory to the manufacturer
                        bool success = MailService.SendMemoryAsync(Identification, SaveFile, IncludeLogFiles).Result;
                        // The .Result above blocks this worker thread until sending has finished,
                        // so finally runs only afterwards.
                        SendSuccess = success;
                        SendError = !success;
                    }
                }
                catch (OperationCanceledException exc)
                {
                    // Cancellation is logged at Info rather than Error level, but it sets the same
                    // flags as a failure. A send error is shown only when sending was asked for.
                    Logger.Info(exc);
                    ReadError = true;
                    SendError = SendToGarviza;
                }
                catch (Exception exc)
                {
                    Logger.Error(exc);
                    ReadError = true;
                    SendError = SendToGarviza;
                }
                finally
                {
                    // Runs after success, failure and cancellation alike. The dialog always ends
                    // in the finished state with progress back at 0.
                    IsReading = false;
                    IsFinished = true;
                    Progress = 0;
                }
            });
            // The task gets no token, so a cancel before it starts still runs its finally. A
            // cancelled source cannot be reset, so it is disposed and replaced to give the next
            // read a fresh token; this runs on the UI thread, like CancelReading.
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
        }

        private void CancelReading()
        {
            // Cancels the source whose token the running read received. ReadMemory then swaps in
            // a new one. Outside a read there is nothing to cancel, so the next read keeps its token.
            if (IsReading)
                _cancellationTokenSource.Cancel();
        }

        private void OpenFileExplorer()
        {
            // An open dialog with CheckFileExists off lets the user type a new name as well as
            // pick an existing file.
            OpenFileDialog dialog = new OpenFileDialog() { Multiselect = false };
            dialog.DefaultExt = "txt";
            dialog.InitialDirectory = Directory;
            dialog.FileName = FileName;
            dialog.CheckFileExists = false;

            OpenFileDialogResult result = dialog.ShowDialog();

            if (result != OpenFileDialogResult.OK)
                return;

            // Multiselect is off, so at most one name comes back.
            string fileName = dialog.FileNames.FirstOrDefault();

            // Ckeck if fileName exists (else, create file).
            if (!File.Exists(fileName))
            {
                // Creates an empty file so the chosen path exists. Dispose releases the handle
                // File.Create returns, so the later write is not blocked by it.
                File.Create(fileName).Dispose();
            }

            // Assigned last, so Directory and FileName are announced for the next time the dialog
            // opens.
            SaveFile = fileName;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            var temp = PropertyChanged;
            temp?.Invoke(this, eventArgs);
        }
    }
}
