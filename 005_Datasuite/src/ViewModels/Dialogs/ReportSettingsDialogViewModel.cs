/*
 * Edits a ReportParameters object for a report dialog: whether current settings are used and where
 * the report file is saved. The constructor with arguments fills an empty or whitespace path with
 * a resource file name under My Documents. OpenFileExplorer lets the user pick a new path through
 * a Windows Forms save dialog filtered to the Docx file type, writing it into the existing
 * ReportParameters object and then raising PropertyChanged for it by hand.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Datasuite.Annotations;
using Datasuite.Properties;
using Datasuite.Report;
using GalaSoft.MvvmLight.Command;
using MitaTix.Shared.Entities.Filetypes;
using Syncfusion.Windows.Shared;
using FileDialog = System.Windows.Forms.FileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using SaveFileDialogResult = System.Windows.Forms.DialogResult;

namespace Datasuite.ViewModels.Dialogs
{
    /// <summary>
    ///     ViewModel for <see cref="ReportSettingsDialog"/>.
    /// </summary>
    public class ReportSettingsDialogViewModel : INotifyPropertyChanged
    {
        private ReportParameters _reportParameters;
        private bool _useCurrentSettings;

        /// <summary>
        /// This constructor does not default the path; OpenFileExplorer falls back to My Documents
        /// and the resource file name when it is empty.
        /// </summary>
        public ReportSettingsDialogViewModel()
        {
            ReportParameters = new ReportParameters();
        }

        /// <summary>
        ///     ReportSettingsDialog constructor.
        /// </summary>
        /// <param name="useCurrentSettings"></param>
        /// <param name="reportParameters"></param>
        public ReportSettingsDialogViewModel(bool useCurrentSettings, ReportParameters reportParameters)
        {
            UseCurrentSettings = useCurrentSettings;
            // The caller's object is stored, so the default path written below and later picks are
            // visible to the caller; it must not be null, since its path is read right away.
            ReportParameters = reportParameters;
            if (ReportParameters.ReportFilePath.IsNullOrWhiteSpace())
            {
                ReportParameters.ReportFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Resources.FileName_KolibriReportDocxFileName);
            }
        }

        public ReportParameters ReportParameters
        {
            get { return _reportParameters; }
            set
            {
                if (Equals(_reportParameters, value))
                    return;

                _reportParameters = value;

                // OpenFileExplorerCommand is announced with the parameters so bindings re-read it.
                OnPropertyChanged("OpenFileExplorerCommand");
                OnPropertyChanged("ReportParameters");
            }
        }

        public bool UseCurrentSettings
        {
            get { return _useCurrentSettings; }
            set
            {
                if (_useCurrentSettings == value)
                    return;
                _useCurrentSettings = value;
                OnPropertyChanged("UseCurrentSettings");
            }
        }

        /// Commands
        // OpenFileExplorer
        public ICommand OpenFileExplorerCommand => new RelayCommand(OpenFileExplorer);

        #region Commands

        /// <summary>
        ///     Opens file explorer to select directory and filename for test report.
        /// </summary>
        private void OpenFileExplorer()
        {
            // The filter takes the form description|*extension, so the dialog lists only files of
            // that type.
            string fileExtension = FileExtensionHelper.GetFileExtension(Filetype.Docx);
            string fileExtensionDescription = FileExtensionHelper.GetFileExtensionDescription(Filetype.Docx);

            var dialog = new SaveFileDialog
            {
                Filter = $"{fileExtensionDescription}|*{fileExtension}",
                DefaultExt = fileExtension
            };

            // An existing path is split so the dialog opens in its folder with its name prefilled.
            if (!ReportParameters.ReportFilePath.IsNullOrWhiteSpace())
            {
                dialog.InitialDirectory = Path.GetDirectoryName(ReportParameters.ReportFilePath);
                dialog.FileName = Path.GetFileName(ReportParameters.ReportFilePath);
            }
            else
            {
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                dialog.FileName = Resources.FileName_KolibriReportDocxFileName;
            }

            SaveFileDialogResult result = dialog.ShowDialog();

            // Any result other than OK leaves the stored path unchanged.
            if (result != SaveFileDialogResult.OK)
                return;

            // Path.Combine with one argument returns it as is, so the chosen full path is stored
            // unchanged.
            ReportParameters.ReportFilePath = System.IO.Path.Combine(dialog.FileName);

            // The path changed inside the same instance, so the setter's Equals check would skip
            // notifying; the change is announced here explicitly.
            OnPropertyChanged("ReportParameters");
        }

        #endregion

        #region Interaction with View

        /// <summary>
        ///     The property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Calls the <see cref="PropertyChanged" />  event.
        /// </summary>
        /// <param name="propertyName"></param>
        [NotifyPropertyChangedInvocator]

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
