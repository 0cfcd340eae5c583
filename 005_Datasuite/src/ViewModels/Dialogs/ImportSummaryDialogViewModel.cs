/*
 * Tracks the progress and outcome of a multi-file import for a summary dialog. The importer
 * reports each file through AddSuccess, AddExisting or AddFailed, which grow one of three
 * collections and announce the counts derived from them. The sum of those counts drives the
 * progress label, measured against TotalFiles. Cancel signals the CancellationTokenSource, which
 * must be assigned from outside. ImportFinished sets ImportIsFinished, whose setter is private, so
 * outside code can only move that flag to true.
 */
using Datasuite.Annotations;
using Datasuite.Properties;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace Datasuite.ViewModels.Dialogs
{
    public class ImportSummaryDialogViewModel : INotifyPropertyChanged
    {

        #region constructor

        public ImportSummaryDialogViewModel()
        {
            // Starts with empty collections so the Add methods can append at once. TotalFiles
            // starts at 1, so until the real count is set the label gets 1 and 1.
            ImportIsFinished = false;
            TotalFiles = 1;
            FilesSucceeded = new List<string>();
            FilesExisting = new List<string>();
            FilesFailed = new Dictionary<string, string>();
        }

        #endregion constructor

        #region commands

        /// <summary>
        /// The cancel command.
        /// </summary>
        public ICommand CancelConverting => new RelayCommand(Cancel);

        #endregion commands

        #region properties

        /// <summary>
        /// Null-safe: a collection that has been set to null counts as zero instead of throwing.
        /// The same holds for Fail and Duplicates.
        /// </summary>
        public int Success => FilesSucceeded?.Count ?? 0;

        public int Fail => FilesFailed?.Count ?? 0;

        public int Duplicates => FilesExisting?.Count ?? 0;

        public int TotalFilesFinished => Success + Fail + Duplicates;

        /// <summary>
        /// Adds one so the label names the file currently being worked on. With 2 succeeded, 1
        /// failed, 0 duplicates and TotalFiles 5, the format receives 4 and 5.
        /// </summary>
        public string TotalFilesFinishedLabel => string.Format(Resources.Label_ProcessingFileXOfY, TotalFilesFinished + 1, TotalFiles);

        private List<string> filesSucceeded;
        // liste von erfogreichen konvertieren sachen
        public List<string> FilesSucceeded
        {
            get => filesSucceeded;
            set
            {
                // Equals on lists compares references, so only assigning a different list instance
                // raises the change events.
                if (Equals(filesSucceeded, value))
                {
                    return;
                }
                filesSucceeded = value;
                OnPropertyChanged(nameof(Success));
                OnPropertyChanged(nameof(TotalFilesFinished));
                OnPropertyChanged(nameof(TotalFilesFinishedLabel));
                // With no argument, CallerMemberName supplies the name FilesSucceeded.
                OnPropertyChanged();
            }
        }

        // liste an datein die schon existieren
        private List<string> filesExisting;

        public List<string> FilesExisting
        {
            get => filesExisting;
            set
            {
                if (Equals(filesExisting, value))
                {
                    return;
                }
                filesExisting = value;
                OnPropertyChanged(nameof(Duplicates));
                OnPropertyChanged(nameof(TotalFilesFinished));
                OnPropertyChanged(nameof(TotalFilesFinishedLabel));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Dictionary with failed files and corresponding error message.
        /// Filename with error message.
        /// </summary>
        private Dictionary<string, string> filesFailed;

        public Dictionary<string, string> FilesFailed
        {
            get => filesFailed;
            set
            {
                if (Equals(filesFailed, value))
                {
                    return;
                }
                filesFailed = value;
                OnPropertyChanged(nameof(Fail));
                OnPropertyChanged(nameof(TotalFilesFinished));
                OnPropertyChanged(nameof(TotalFilesFinishedLabel));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Needed for the cancel button
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        public CancellationTokenSource CancellationTokenSource
        {
            get => cancellationTokenSource;
            set
            {
                if (Equals(cancellationTokenSource, value))
                {
                    return;
                }
                cancellationTokenSource = value;
                // Announces CancelConverting so that bindings pick up a new command object after
                // the token source is swapped.
                OnPropertyChanged(nameof(CancelConverting));
                OnPropertyChanged();
            }
        }

        private int totalFiles;

        public int TotalFiles
        {
            get => totalFiles;
            set
            {
                if (totalFiles == value)
                {
                    return;
                }
                totalFiles = value;
                OnPropertyChanged(nameof(TotalFilesFinishedLabel));
                OnPropertyChanged();
            }
        }

        private bool importIsFinished;
        public bool ImportIsFinished
        {
            get => importIsFinished;
            // Private, so only code in this class can change the flag. Outside callers can set it
            // only through ImportFinished, which sets it to true.
            private set
            {
                if (importIsFinished == value)
                {
                    return;
                }
                importIsFinished = value;
                OnPropertyChanged();
            }
        }

        #endregion properties

        #region Methods
        #region public

        /// <summary>
        /// Adds a file to a list of the files successfully converted
        /// </summary>
        /// <param name="fileName">Neccessary for display whitch file is converted correctly</param>
        public void AddSuccess(string fileName)
        {
            // Adding in place bypasses the setter, so the counts and label are raised here by hand.
            // FilesSucceeded must be non-null.
            FilesSucceeded.Add(fileName);
            OnPropertyChanged(nameof(FilesSucceeded));
            OnPropertyChanged(nameof(Success));
            OnPropertyChanged(nameof(TotalFilesFinished));
            OnPropertyChanged(nameof(TotalFilesFinishedLabel));
        }

        public void AddExisting(string fileName)
        {
            // FilesExisting must be non-null. This method raises the same set of notifications as
            // AddSuccess, here for the duplicate count.
            FilesExisting.Add(fileName);
            OnPropertyChanged(nameof(FilesExisting));
            OnPropertyChanged(nameof(Duplicates));
            OnPropertyChanged(nameof(TotalFilesFinished));
            OnPropertyChanged(nameof(TotalFilesFinishedLabel));
        }

        /// <summary>
        /// Adds the failed file to a Dictionary
        /// </summary>
        /// <param name="fileName">The importing filename</param>
        /// <param name="message">Error details</param>
        public void AddFailed(string fileName, string message)
        {
            // Dictionary.Add throws ArgumentException if the file name is already a key, so each
            // failed file name can be reported only once.
            FilesFailed.Add(fileName, message);
            OnPropertyChanged(nameof(FilesFailed));
            OnPropertyChanged(nameof(Fail));
            OnPropertyChanged(nameof(TotalFilesFinished));
            OnPropertyChanged(nameof(TotalFilesFinishedLabel));
        }

        /// <summary>
        /// Changes the properties ImportIsFinished to True
        /// </summary>
        public void ImportFinished()
        {
            ImportIsFinished = true;
            OnPropertyChanged(nameof(ImportIsFinished));
        }

        #endregion public

        #region private

        /// <summary>
        /// Cancels the work
        /// </summary>
        private void Cancel()
        {
            // CancellationTokenSource must already be set when the button runs this. The check
            // skips Cancel when cancellation was already requested.
            if (!CancellationTokenSource.IsCancellationRequested)
            {
                CancellationTokenSource.Cancel();
            }
        }
        #endregion private
        #endregion Methods

        #region events

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Handlers run synchronously on whichever thread called the setter or Add method.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion events
    }
}
