/*
 * Drives the export screen: it reads the records chosen elsewhere through the shared
 * SelectedDataRecords singleton, renders chart thumbnails and images, and writes files through the
 * injected mapping, channel-name, report and export services. Each command takes a flag that picks
 * between the full records and copies trimmed to the chart's current zoom window.
 * BuildRecordsToExport produces that list, and ExportAs or Report asks for a target with a save
 * dialog, builds one request per record, and hands a single file or a zip archive to the export
 * service. The cached first and last dates that the zoom window is derived from are reset whenever
 * the singleton raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using AutoMapper;
using Datasuite.Annotations;
using Datasuite.Mapping;
using Datasuite.Models;
using Datasuite.Models.DataRecord;
using Datasuite.Report;
using Datasuite.Services.ChartImage;
using Datasuite.Services.NotificationService;
using Datasuite.Views;
using Datasuite.Views.Dialogs;
using GalaSoft.MvvmLight.Command;
using Jot;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Filetypes;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.Export;
using MitaTix.Shared.Export.ReportEngines;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using NLog;
using Force.DeepCloner;
using Datasuite.ViewModels.Dialogs;
using ReportParameters = Datasuite.Report.ReportParameters;

namespace Datasuite.ViewModels
{
	/// <summary>
	/// View model for the graph-based export page; it keeps no records of its own and reads them
	/// from the singleton on every use.
	/// </summary>
	public class ExportViewModel : IViewModel, INotifyPropertyChanged
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		private readonly IMapping<DataRecord, MeasurementFileFormat> _mapper;
		private readonly IChartImageService _chartImageService;
		private readonly IReportService _reportService;
		private readonly INotificationService _notificationService;
		private readonly IChannelNameService _channelNameService;
		private readonly IExportService _exportService;
		private string _thumbnailCustomRecord;
		private string _thumbnailFullRecord;
		private DateTime _firstDate;
		private DateTime _lastDate;
		/// <summary>
		/// Character class matching / \ ? % * : | " &lt; and &gt;, so a record name such as "Pump
		/// 1/2" becomes "Pump 1_2" in GenerateFileName.
		/// </summary>
		private readonly string _illegalFilenameCharactersRegex = "[/\\\\?%*:|\"<>]";
		private readonly string _illegalFilenameCharactersReplacement = "_";
		/// <summary>
		/// Persists chosen report parameters between dialog openings; it is configured afresh each
		/// time the report dialog opens.
		/// </summary>
		private readonly StateTracker _stateTracker;
		/// <summary>
		/// Series of the full, unzoomed records, filled by GenerateDataSeries and used for the full
		/// thumbnail and full-record report images.
		/// </summary>
		private ObservableCollection<Datasuite.Models.Visualize.DataSerie> _dataSeries;

		public ExportViewModel(IMapping<DataRecord, MeasurementFileFormat> mapper, IChartImageService chartImageService,
			IReportService reportService, INotificationService notificationService, IChannelNameService channelNameService, IExportService exportService)
		{
			_mapper = mapper;
			_chartImageService = chartImageService;
			_reportService = reportService;
			_notificationService = notificationService;
			_channelNameService = channelNameService;
			_exportService = exportService;
			// Any property change on the singleton runs DataSeriesChanged, so the cached date
			// range is dropped whenever the selection changes.
			SelectedDataRecords.Instance.PropertyChanged += DataSeriesChanged;
			_stateTracker = new StateTracker();
			// MinValue and MaxValue act as "not yet computed" markers for the lazy getters of
			// FirstDate and LastDate.
			_firstDate = DateTime.MinValue;
			_lastDate = DateTime.MaxValue;
		}

		/// <summary>
		/// True when the chart settings differ from a default ChartSettings instance or when any
		/// current series reports a modified setting; the view uses it to tell whether the custom
		/// export differs from the full one.
		/// </summary>
		public bool IsCustomRecordModified => !(CurrentChartSettings.Equals(new Models.ChartSettings.ChartSettings()) && SelectedDataRecords.Instance.CurrentDataSeries.All(x => !x.Setting.IsModified()));

		public string ThumbnailFullRecord
		{
			get => _thumbnailFullRecord;
			set
			{
				// Ordinal comparison skips the notification when the same thumbnail string is
				// assigned again.
				if (string.Equals(_thumbnailFullRecord, value, StringComparison.Ordinal)) return;
				_thumbnailFullRecord = value;
				OnPropertyChanged();
			}
		}

		public string ThumbnailCustomRecord
		{
			get => _thumbnailCustomRecord;
			set
			{
				if (string.Equals(_thumbnailCustomRecord, value, StringComparison.Ordinal)) return;
				_thumbnailCustomRecord = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Counts overflow calculations over all selected records together, so two records with one
		/// each give a total of two and yield false.
		/// </summary>
		public bool HasOneOverflowCalculation => SelectedDataRecords.Instance.Records.Sum(x => x.Header.ChannelCalculations.Count(calc => IsOverflowCalculation(calc.CalculationTypeId))) == 1;
		public bool HasOverflowCalculation => SelectedDataRecords.Instance.Records.Any(rec => rec.Header.ChannelCalculations.Any(calc => IsOverflowCalculation(calc.CalculationTypeId)));

		/// <summary>
		/// An id counts as overflow when it maps to the Poleni, Thomson or Venturi calculation
		/// type.
		/// </summary>
		private bool IsOverflowCalculation(int calculationId)
		{
			return (CalculationTypeInfo.GetCalculationType(calculationId) == CalculationType.OverflowPoleni)
					|| (CalculationTypeInfo.GetCalculationType(calculationId) == CalculationType.OverflowThomson)
					|| (CalculationTypeInfo.GetCalculationType(calculationId) == CalculationType.OverflowVenturi);
		}

		public Models.ChartSettings.ChartSettings CurrentChartSettings => SelectedDataRecords.Instance.CurrentChartSettings;

		public DateTime FirstDate
		{
			get
			{
				// With no series the getter returns MinValue and caches nothing, because MinValue
				// is also the "not computed" marker.
				if (!CurrentDataSeries.Any()) return DateTime.MinValue;
				if (_firstDate == DateTime.MinValue)
				{
					// Earliest date over all points of all current series; computed once and kept
					// until DataSeriesChanged resets it.
					_firstDate = CurrentDataSeries.SelectMany(x => x.SerieCollection).Min(x => x.Date);
				}
				return _firstDate;
			}
		}

		/// <summary>
		/// ZoomPosition is applied as a fraction of the whole time range: for a 10-day range and
		/// ZoomPosition 0.2 the window starts 2 days after FirstDate.
		/// </summary>
		public DateTime FirstDateCurrentSettings => FirstDate.Add(TimeSpan.FromMilliseconds(TimeRange.TotalMilliseconds * CurrentChartSettings.TimeAxis.ZoomPosition));

		public DateTime LastDate
		{
			get
			{
				// An empty selection also yields MinValue here, so TimeRange becomes zero and both
				// zoom bounds collapse onto MinValue.
				if (!CurrentDataSeries.Any()) return DateTime.MinValue;
				if (_lastDate == DateTime.MaxValue)
				{
					_lastDate = CurrentDataSeries.SelectMany(x => x.SerieCollection).Max(x => x.Date);
				}
				return _lastDate;
			}
		}

		/// <summary>
		/// The window end adds ZoomFactor as a further fraction of the range: with a 10-day range,
		/// ZoomPosition 0.2 and ZoomFactor 0.5 it ends 7 days after FirstDate.
		/// </summary>
		public DateTime LastDateCurrentSettings => FirstDate.Add(TimeSpan.FromMilliseconds(TimeRange.TotalMilliseconds * CurrentChartSettings.TimeAxis.ZoomPosition + TimeRange.TotalMilliseconds * CurrentChartSettings.TimeAxis.ZoomFactor));

		/// <summary>
		/// Span between the cached first and last dates; both zoom-bound properties scale it.
		/// </summary>
		private TimeSpan TimeRange => LastDate.Subtract(FirstDate);

		public ObservableCollection<Datasuite.Models.Visualize.DataSerie> CurrentDataSeries => SelectedDataRecords.Instance.CurrentDataSeries;

		public string Title => Properties.Resources.Title_Export;
		public ViewModelType ViewModelType => ViewModelType.GraphBased;
		/// <summary>
		/// Each command passes its bool parameter on as useCurrentSettings: true exports the zoomed
		/// copies, false the full records.
		/// </summary>
		public ICommand ExportExcelCommand => new RelayCommand<bool>(ExportExcel);
		public ICommand ExportCsvCommand => new RelayCommand<bool>(ExportCsv);
		public ICommand ExportPngCommand => new RelayCommand<bool>(ExportPng);
		public ICommand ExportJsonCommand => new RelayCommand<bool>(ExportJson);
		public ICommand ExportHydrasCommand => new RelayCommand<bool>(ExportHydras);
		public ICommand ExportOverflowSummaryCommand => new RelayCommand<bool>(ExportOverflowSummary);
		public ICommand CreateReportCommand => new RelayCommand<bool>(OpenReportSettingsDialog);

		private ObservableCollection<Datasuite.Models.Visualize.DataSerie> DataSeries
		{
			get => _dataSeries;
			set
			{
				if (Equals(_dataSeries, value)) return;
				_dataSeries = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Public so NavigatedTo can call it with null arguments; it clears both date caches and
		/// then notifies every property derived from the dates or the overflow calculations.
		/// </summary>
		public void DataSeriesChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			_firstDate = DateTime.MinValue;
			_lastDate = DateTime.MaxValue;
			OnPropertyChanged(nameof(FirstDate));
			OnPropertyChanged(nameof(LastDate));
			OnPropertyChanged(nameof(FirstDateCurrentSettings));
			OnPropertyChanged(nameof(LastDateCurrentSettings));
			OnPropertyChanged(nameof(HasOneOverflowCalculation));
			OnPropertyChanged(nameof(HasOverflowCalculation));
		}
		
		/// <summary>
		/// Builds report parameters from the selected record headers, one array entry per record in
		/// selection order, then shows the settings dialog; the report itself is created in
		/// ClosedReportDialog.
		/// </summary>
		private async void OpenReportSettingsDialog(bool useCurrentSettings)
		{
			var report = new ReportParameters
			{
				RecordNames = SelectedDataRecords.Instance.Records.Select(x => x.Header.CustomAttributes.RecordName).ToArray(),
				DeviceNames = SelectedDataRecords.Instance.Records.Select(x => x.Header.DeviceName).ToArray(),
				DeviceTypes = SelectedDataRecords.Instance.Records.Select(x => x.Header.DeviceType).ToArray(),
				SerialNumbers = SelectedDataRecords.Instance.Records.Select(x => x.Header.SerialNumber).ToArray()
			};

			// Jot restores the stored Title, ReportFilePath and OptionalParameters into the new
			// parameters before the dialog shows them, and saves them again whenever the object
			// raises PropertyChanged.
			_stateTracker.Configure(report).IdentifyAs(Globals.StateTrackerReportParameters).AddProperties(rep => rep.Title, rep => rep.ReportFilePath, rep => rep.OptionalParameters).RegisterPersistTrigger("PropertyChanged").Apply();

			var viewmodel = new ReportSettingsDialogViewModel(useCurrentSettings, report);
			var view = new ReportSettingsDialog{ DataContext = viewmodel };

			// The view model travels to the closing handler as the dialog content's DataContext,
			// where the edited parameters are read back.
			await DialogHost.Show(view, Globals.RootDialog, OpenedReportDialog, ClosedReportDialog);
		}

		private void OpenedReportDialog(object sender, DialogOpenedEventArgs eventargs)
		{
		}

		private void ClosedReportDialog(object sender, DialogClosingEventArgs eventargs)
		{
			// Only a dialog closed with the parameter true goes on to create a report; any other
			// close leaves without action.
			if (!(bool)eventargs.Parameter) return;
			var window = (ReportSettingsDialog)eventargs.Session.Content;
			var viewModel = (ReportSettingsDialogViewModel)window.DataContext;
			CreateReport(viewModel.ReportParameters, viewModel.UseCurrentSettings);
		}

		/// <summary>
		/// Rebuilds the full series first so DataSeries reflects the current selection when
		/// useCurrentSettings is false.
		/// </summary>
		private void CreateReport(ReportParameters parameters, bool useCurrentSettings)
		{
			GenerateDataSeries();
			try
			{
				// The chart is drawn at 1500 by 1000 pixels; if drawing fails a warning is shown
				// and the report is still produced, with ImagePath left as it was.
				parameters.ImagePath = _chartImageService.CreatePng(useCurrentSettings ? CurrentChartSettings : new Models.ChartSettings.ChartSettings(), useCurrentSettings ? CurrentDataSeries : DataSeries, 1500, 1000);
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, Properties.Resources.Warn_ChartToPngFailed);
				_notificationService.ShowWarning(Properties.Resources.Message_ChartToPngFailed);
			}

			// The time span is taken from the earliest and latest point over whichever series set
			// the flag selected, not from the zoom bounds.
			parameters.StartTime = (useCurrentSettings ? CurrentDataSeries : DataSeries).Min(x => x.SerieCollection.Min(y => y.Date));
			parameters.EndTime = (useCurrentSettings ? CurrentDataSeries : DataSeries).Max(x => x.SerieCollection.Max(y => y.Date));
			try
			{
				_reportService.Report(parameters);
				_notificationService.ShowSuccess(Properties.Resources.Message_ReportCreated);
			}
			catch (IOException ex)
			{
				Logger.Warn(ex, Properties.Resources.Warn_DocumentCreationFailed);
				_notificationService.ShowWarning(Properties.Resources.Message_DocumentCreationFailed);
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, Properties.Resources.Warn_GenerationReportFailed);
				_notificationService.ShowWarning(Properties.Resources.Warn_GenerationReportFailed);
			}

			// The file at ReportFilePath is opened with its default program whether or not the
			// report call succeeded; a failure to start it is only logged.
			try
			{
				var p = new Process { StartInfo = { FileName = parameters.ReportFilePath } };
				p.Start();
			}
			catch (Exception ex)
			{
				Logger.Warn(ex, "Report could not be opened with standard a program");
			}
		}

		/// <summary>
		/// Select is deferred, so each record is mapped when the result is enumerated, and again on
		/// every further enumeration.
		/// </summary>
		private IEnumerable<MeasurementFileFormat> BuildMeasurementFileFormatToExport(bool useCurrentSettings)
		{
			return BuildRecordsToExport(useCurrentSettings).Select(x => _mapper.Map(x));
		}

		/// <summary>
		/// With the flag set, each selected record is cloned and its body cut to the zoom window;
		/// without it the singleton's own collection is returned, so callers must not change it.
		/// </summary>
		private Collection<DataRecord> BuildRecordsToExport(bool useCurrentSettings)
		{
			ObservableCollection<DataRecord> recordsToExport = new ObservableCollection<DataRecord>();
			if (useCurrentSettings)
			{
				foreach (var rec in SelectedDataRecords.Instance.Records)
				{
					recordsToExport.Add((DataRecord)rec.Clone());
				}

				foreach (var rec in recordsToExport)
				{
					// Both bounds are inclusive. The header's first and last measurement are then
					// set from the trimmed body so they match the exported points; the clone shares
					// the selected record's header, so it gets a copy of its own first.
					rec.Body = new ObservableCollection<DataRecordMeasurePoint>(rec.Body.Where(x => x.Time.CompareTo(FirstDateCurrentSettings) >= 0 && x.Time.CompareTo(LastDateCurrentSettings) <= 0).ToList());
					rec.Header = (DataRecordHeader)rec.Header.Clone();
					rec.Header.FirstMeasurementUTC = rec.StartDate;
					rec.Header.LastMeasurementUTC = rec.EndDate;
				}
			}
			else
			{
				// No copy is made here: the returned collection is the one held by
				// SelectedDataRecords.
				recordsToExport = SelectedDataRecords.Instance.Records;
			}
			return recordsToExport;
		}

		private void ExportExcel(bool useCurrentSettings)
		{
			ExportAs(Filetype.Excel, BuildRecordsToExport(useCurrentSettings));
		}

		private void ExportPng(bool useCurrentSettings)
		{
			ExportAs(Filetype.Png, BuildRecordsToExport(useCurrentSettings));
		}

		private void ExportCsv(bool useCurrentSettings)
		{
			ExportAs(Filetype.Csv, BuildRecordsToExport(useCurrentSettings));
		}

		private void ExportJson(bool useCurrentSettings)
		{
			ExportAs(Filetype.GarvizaMeasurementFileFormat, BuildRecordsToExport(useCurrentSettings));
		}

		private void ExportHydras(bool useCurrentSettings)
		{
			ExportAs(Filetype.Hydras, BuildRecordsToExport(useCurrentSettings));
		}

		/// <summary>
		/// Records with two or more overflow calculations are split into deep copies that each
		/// carry only one of them, so a record with a Thomson and a Poleni calculation yields two
		/// summary entries; records with fewer pass through unchanged.
		/// </summary>
		private void ExportOverflowSummary(bool useCurrentSettings)
		{
			var records = BuildMeasurementFileFormatToExport(useCurrentSettings);
			var extendedList = new List<MeasurementFileFormat>();
			foreach(var record in records)
			{
				if (HasMultipleOverflowCalculations(record?.Header?.ChannelCalculations))
				{
					var overflowChannelCalculations = GetOverflowCalculations(record.Header.ChannelCalculations);
					foreach (var calc in overflowChannelCalculations)
					{
						var multipleRecord = record.DeepClone();
						// Replacing the list drops every other calculation, overflow or not, from
						// that copy.
						multipleRecord.Header.ChannelCalculations = new List<MeasurementFileFormatChannelCalculation> { calc };
						extendedList.Add(multipleRecord);
					}
				}
				else
				{
					extendedList.Add(record);
				}
			}
			Report(ReportType.OverflowSummary, extendedList);
		}

		/// <summary>
		/// Thumbnails are cleared first, then DataSeries is rebuilt before the thumbnails because
		/// the full thumbnail reads it; the date caches are reset last so the view rereads the
		/// range.
		/// </summary>
		public void NavigatedTo()
		{
			ThumbnailCustomRecord = string.Empty;
			ThumbnailFullRecord = string.Empty;
			GenerateDataSeries();
			GenerateThumbnails();
			DataSeriesChanged(null, null);
			OnPropertyChanged(nameof(IsCustomRecordModified));
		}

		private void GenerateThumbnails()
		{
			ThumbnailCustomRecord = CreateCustomThumbnail();
			ThumbnailFullRecord = CreateFullThumbnail();
		}

		private string CreateCustomThumbnail()
		{
			var thumbnailCustom = _chartImageService.CreateThumbnail(CurrentChartSettings, CurrentDataSeries);
			return thumbnailCustom;
		}

		private string CreateFullThumbnail()
		{
			var thumbnailFull = _chartImageService.CreateThumbnail(new Models.ChartSettings.ChartSettings(), DataSeries);
			return thumbnailFull;
		}

		/// <summary>
		/// Nothing is released on leaving; the singleton subscription from the constructor stays in
		/// place.
		/// </summary>
		public void NavigatedFrom()
		{
		}

		/// <summary>
		/// With one record the dialog offers PDF then DOCX and the file is written directly; with
		/// several only zip is offered and each record becomes its own PDF inside the archive. Only
		/// a single-record result is opened afterwards, and any failure shows a message box naming
		/// the log file.
		/// </summary>
		public void Report(ReportType reportType, IEnumerable<MeasurementFileFormat> records)
		{
			// Count() enumerates the sequence, and it is enumerated again later, so a deferred
			// input is evaluated several times.
			var numberOfRecords = records.Count();

			var defaultEntensionArchive = FileExtensionHelper.GetFileExtension(Filetype.Docx);
			var descriptionExtensionArchive = FileExtensionHelper.GetFileExtensionDescription(Filetype.Docx);

			var defaultEntensionSingle = FileExtensionHelper.GetFileExtension(Filetype.Pdf);
			var descriptionExtensionSingle = FileExtensionHelper.GetFileExtensionDescription(Filetype.Pdf);

			var defaultZipEntension = FileExtensionHelper.GetFileExtension(Filetype.Zip);
			var descriptionZipEntension = FileExtensionHelper.GetFileExtensionDescription(Filetype.Zip);

			var dialog = new SaveFileDialog
			{
				InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
				Filter = $"{descriptionExtensionSingle}|*{defaultEntensionSingle}|{descriptionExtensionArchive}|*{defaultEntensionArchive}",
				DefaultExt = defaultEntensionSingle, 
				FileName = GenerateFileName(records)
			};

			if (numberOfRecords > 1)
			{
				dialog.Filter = $"{descriptionZipEntension}|*{defaultZipEntension}";
				dialog.DefaultExt = defaultZipEntension;
			}

			var result = dialog.ShowDialog();

			if (result == true)
			{
				// GetDirectoryName returns null for a root path; the documents folder is then used
				// instead.
				var path = Path.GetDirectoryName(dialog.FileName) ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				// The extension is stripped because the file type is passed separately to
				// ExportFileInfo.
				var filename = Path.GetFileNameWithoutExtension(dialog.FileName);
				string fullPath = string.Empty;
				var _overflowReportTemplatePath = new ReportTemplateInfo(reportType, Globals.OverflowReportTemplate);

				try
				{
					if (numberOfRecords == 1)
					{
						var dto = records.FirstOrDefault();
						Filetype fileType;
						// FilterIndex is one-based: 1 is the PDF entry and 2 the DOCX entry of the
						// single-record filter.
						switch (dialog.FilterIndex)
						{
							case 1:
								fileType = Filetype.Pdf;
								break;
							case 2:
								fileType = Filetype.Docx;
								break;
							default:
								fileType = Filetype.Pdf;
								break;
						}

						var channels = _channelNameService.GetChannelsWithNames(dto.Header.UniqueSerialNumber, DeviceInfo.GetInfo(dto.Header.DeviceType).DeviceType);
						// Only channels whose measurement definition appears in the record body
						// are passed on, so unmeasured channels stay out of the report.
						var measuredChannels = channels.Where(x => dto.Header.MeasurementDefinitionsInBody.Contains(x.MeasurementDefinitionId)).ToList();
						var exportFileInfo = new ExportFileInfo(path, filename, fileType);
						var exportRequest = new ExportRequest(exportFileInfo, dto, measuredChannels, dto.Header.ChannelCalculations);

						fullPath = _exportService.Report(exportRequest, _overflowReportTemplatePath, GenerateExportPreferences());
					}
					else if (numberOfRecords > 1)
					{
						var exportRequests = new List<IExportRequest>();
						exportRequests.AddRange(records.Select(rec =>
						{
							// Entries inside the archive are named from each header's default
							// record name; the chosen file name only names the zip.
							var exportFileInfo = new ExportFileInfo(rec.Header.GenerateDefaultRecordName(), Filetype.Pdf);
							var measuredChannels = _channelNameService.GetChannelsWithNames(rec.Header.UniqueSerialNumber, DeviceInfo.GetInfo(rec.Header.DeviceType).DeviceType).Where(x => rec.Header.MeasurementDefinitionsInBody.Contains(x.MeasurementDefinitionId));
							return new ExportRequest(exportFileInfo, rec, measuredChannels, rec.Header.ChannelCalculations);
						}));
						var exportArchiveFileInfo = new ExportFileInfo(path, filename, Filetype.Zip);
						fullPath = _exportService.ReportArchive(exportRequests, exportArchiveFileInfo, _overflowReportTemplatePath, GenerateExportPreferences());
					}

					Logger.Info($"{numberOfRecords} {(numberOfRecords == 1 ? "Record" : "Records")} exportet to: {fullPath}");
					_notificationService.ShowSuccess(string.Format(Properties.Resources.Label_SuccessfullyExportetTo, fullPath));
					try
					{
						if (records.Count() == 1)
						{
							var p = new Process { StartInfo = { FileName = fullPath } };
							p.Start();
						}
					}
					catch (Exception ex)
					{
						Logger.Warn(ex, "Export could not be opened with standard a program");
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Reporting failed");
					MessageBox.Show($"{Properties.Resources.Exception_ExportFailedMessage} ({Path.Combine(Globals.LogFilePath, Globals.LogFileName)})", Properties.Resources.Exception_ExportFailed, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// Image types stay images whatever the record count, while other types become a zip once
		/// there is more than one record: three records as Csv give a zip dialog, one gives a Csv
		/// dialog.
		/// </summary>
		public void ExportAs(Filetype fileType, ICollection<DataRecord> records)
		{
			var numberOfRecords = records.Count;
			var exportAsType = (fileType == Filetype.Jpeg || fileType == Filetype.Png) ? fileType : (numberOfRecords > 1) ? Filetype.Zip : fileType;
			var defaultEntension = FileExtensionHelper.GetFileExtension(exportAsType);
			var description = FileExtensionHelper.GetFileExtensionDescription(exportAsType);

			var dialog = new SaveFileDialog
			{
				InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
				Filter = $"{description}|*{defaultEntension}",
				DefaultExt = defaultEntension,
				FileName = GenerateFileName(records)
			};

			var result = dialog.ShowDialog();
			
			if (result == true)
			{
				var path = Path.GetDirectoryName(dialog.FileName) ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
				var filename = Path.GetFileNameWithoutExtension(dialog.FileName);
				string fullPath = string.Empty;

				try
				{
					if (fileType == Filetype.Jpeg || fileType == Filetype.Png)
					{
						// The image is drawn from the current chart settings and series; the
						// records only supply the suggested file name.
						fullPath = _chartImageService.CreatePng(CurrentChartSettings, CurrentDataSeries, 1500, 1000, Path.Combine(path, filename + FileExtensionHelper.GetFileExtension(fileType)));
					}
					else
					{
						if (numberOfRecords == 1)
						{
							// A single record is mapped to the file format before its channels are
							// looked up from the mapped header.
							var dto = _mapper.Map(records.FirstOrDefault());
							var channels = _channelNameService.GetChannelsWithNames(dto.Header.UniqueSerialNumber, DeviceInfo.GetInfo(dto.Header.DeviceType).DeviceType);
							var measuredChannels = channels.Where(x => dto.Header.MeasurementDefinitionsInBody.Contains(x.MeasurementDefinitionId)).ToList();
							var exportFileInfo = new ExportFileInfo(path, filename, fileType);
							var exportRequest = new ExportRequest(exportFileInfo, dto, measuredChannels, dto.Header.ChannelCalculations);
							fullPath = _exportService.Export(exportRequest, GenerateExportPreferences());
						}
						else if (numberOfRecords > 1)
						{
							var exportRequests = new List<IExportRequest>();
							exportRequests.AddRange(records.Select(rec =>
							{
								var exportFileInfo = new ExportFileInfo(rec.Header.GenerateDefaultRecordName(), fileType);
								var measuredChannels = _channelNameService.GetChannelsWithNames(rec.Header.UniqueSerialNumber, DeviceInfo.GetInfo(rec.Header.DeviceType).DeviceType).Where(x => rec.Header.MeasurementDefinitionsInBody.Contains(x.MeasurementDefinitionId));
								// Each record is mapped inside the request, while the calculations
								// passed alongside come from the unmapped record header.
								return new ExportRequest(exportFileInfo, _mapper.Map(rec), measuredChannels, rec.Header.ChannelCalculations);
							}));
							var exportArchiveFileInfo = new ExportFileInfo(path, filename, Filetype.Zip);
							fullPath = _exportService.ExportArchive(exportRequests, exportArchiveFileInfo, GenerateExportPreferences());
						}
					}

					Logger.Info($"{numberOfRecords} {(numberOfRecords == 1 ? "Record" : "Records")} exportet to: {fullPath}");
					_notificationService.ShowSuccess(string.Format(Properties.Resources.Label_SuccessfullyExportetTo, fullPath));
					try
					{
						// The written file is opened with the default program, unless it is a zip
						// archive; a failure to start it is only logged.
						if (exportAsType != Filetype.Zip)
						{
							var p = new Process { StartInfo = { FileName = fullPath } };
							p.Start();
						}
					}
					catch (Exception ex)
					{
						Logger.Warn(ex, "Export could not be opened with standard a program");
					}
				}
				catch (Exception ex)
				{
					Logger.Error(ex, "Export failed");
					MessageBox.Show($"{Properties.Resources.Exception_ExportFailedMessage} ({Path.Combine(Globals.LogFilePath, Globals.LogFileName)})", Properties.Resources.Exception_ExportFailed, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// True only when two or more overflow calculations are present.
		/// </summary>
		private bool HasMultipleOverflowCalculations(IEnumerable<MeasurementFileFormatChannelCalculation> calc)
		{
			return GetOverflowCalculations(calc)?.Count() > 1;
		}

		private IEnumerable<MeasurementFileFormatChannelCalculation> GetOverflowCalculations(IEnumerable<MeasurementFileFormatChannelCalculation> calc)
		{
			// Matches by casting the enum values to ids, where IsOverflowCalculation instead looks
			// the id up through CalculationTypeInfo.
			return calc.Where(x => (x.CalculationTypeId == (int)CalculationType.OverflowThomson) || (x.CalculationTypeId == (int)CalculationType.OverflowVenturi) || (x.CalculationTypeId == (int)CalculationType.OverflowPoleni));
		}

		private string GenerateFileName(IEnumerable<MeasurementFileFormat> records)
		{
			// A single record supplies its record name, and a missing header, attributes or name
			// falls back to the default name; two or more records always use the default name.
			var filename = (records.Count() == 1) ? records.FirstOrDefault()?.Header?.CustomAttributes?.RecordName ?? Globals.DefaultExportFileName : Globals.DefaultExportFileName;
			filename =  Regex.Replace(filename, _illegalFilenameCharactersRegex, _illegalFilenameCharactersReplacement);
			return filename;
		}

		/// <summary>
		/// Built fresh for every export, so changes to the decimal settings, units or current
		/// culture apply to the next file without a restart.
		/// </summary>
		private ExportPreferences GenerateExportPreferences()
		{
			return new ExportPreferences()
			{
				DecimalPlaces = new Dictionary<UnitType, int> {
					{ UnitType.Area, Properties.Settings.Default.AreaDecimals },
					{ UnitType.Conductivity, Properties.Settings.Default.ConductivityDecimals },
					{ UnitType.Flow, Properties.Settings.Default.FlowDecimals },
					{ UnitType.Force, Properties.Settings.Default.ForceDecimals },
					{ UnitType.Length, Properties.Settings.Default.LengthDecimals },
					{ UnitType.Pressure, Properties.Settings.Default.PressureDecimals },
					{ UnitType.Temperature, Properties.Settings.Default.TemperatureDecimals },
					{ UnitType.Voltage, Properties.Settings.Default.VoltageDecimals },
					{ UnitType.Volume, Properties.Settings.Default.VolumeDecimals },
				},
				CustomUnits = UnitInfo.CurrentUnits(),
				NumbersFormatCulture = CultureInfo.CurrentCulture
			};
		}

		/*
		 * Find distinct by using DistinctTimeInMeasurmentsComparer
		 */
		private List<Measurements> FilterOutTimeDuplicatesFromDaylightSavingSwitch(List<Measurements> body)
		{
			// Distinct keeps the first of the points that the comparer treats as equal, in input
			// order, and the survivors are then sorted by Time.
			return body.Distinct(new DistinctTimeInMeasurmentsComparer()).OrderBy(a => a.Time).ToList();
		}

		private void GenerateDataSeries()
		{
			// Assigning through the property raises PropertyChanged for DataSeries only when a
			// different collection instance is returned.
			DataSeries = SelectedDataRecords.Instance.GenerateDataSeries();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Raised with the caller's member name unless a name is given; nothing happens when no
			// handler is attached.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

}
