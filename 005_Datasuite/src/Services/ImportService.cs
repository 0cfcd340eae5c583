using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Datasuite.ViewModels.Dialogs;
using Datasuite.Views.Dialogs;
using GalaSoft.MvvmLight.Messaging;
using MaterialDesignThemes.Wpf;
using NLog;

namespace Datasuite.Services
{
    public interface IImportService
    {
        /// <summary>Imports the record files and shows the import summary while it runs.</summary>
        void ImportDX5FilesWithDialog(string[] fileNames);
    }

    /// <summary>
    /// Copies record files in the program's JSON record format into the record folder. Records
    /// already there are skipped. The .dx5 format of older loggers is not described anywhere in the
    /// program, so such files are reported as failed.
    /// </summary>
    public class ImportService : IImportService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IMeasurementFileService _fileService;

        public ImportService(IMeasurementFileService fileService)
        {
            _fileService = fileService;
        }

        public async void ImportDX5FilesWithDialog(string[] fileNames)
        {
            var summary = new ImportSummaryDialogViewModel
            {
                TotalFiles = fileNames.Length,
                CancellationTokenSource = new System.Threading.CancellationTokenSource()
            };
            var dialog = DialogHost.Show(new ImportSummaryDialog { DataContext = summary }, Globals.RootDialog);
            await Task.Run(() => ImportFiles(fileNames, summary));
            summary.ImportFinished();
            Messenger.Default.Send(summary.Success, Globals.MessengerDataRecordsChanged);
            await dialog;
        }

        /// <summary>Imports the files one by one into the summary until it is cancelled.</summary>
        public void ImportFiles(IEnumerable<string> fileNames, ImportSummaryDialogViewModel summary)
        {
            var existingIds = new HashSet<string>(_fileService.ReadAllRecordIds());
            foreach (var fileName in fileNames)
            {
                if (summary.CancellationTokenSource?.IsCancellationRequested == true) return;
                try
                {
                    if (!Path.GetExtension(fileName).Equals(".json", StringComparison.OrdinalIgnoreCase))
                    {
                        summary.AddFailed(fileName, "Unknown file format: " + Path.GetExtension(fileName));
                        continue;
                    }
                    var record = _fileService.ReadFileKolibriFormat(fileName);
                    if (string.IsNullOrEmpty(record?.Header?.RecordId))
                    {
                        summary.AddFailed(fileName, "The file holds no record.");
                    }
                    else if (existingIds.Contains(record.Header.RecordId))
                    {
                        summary.AddExisting(fileName);
                    }
                    else
                    {
                        _fileService.WriteToFile(record);
                        existingIds.Add(record.Header.RecordId);
                        summary.AddSuccess(fileName);
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Import failed: " + fileName);
                    summary.AddFailed(fileName, e.Message);
                }
            }
        }
    }
}
