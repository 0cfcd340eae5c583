/*
 * Reads measurement records from the selected device and stores them through the file service. On
 * navigation, the device's table of contents is read on a background task if none is cached. The
 * user then picks headers, and each one is read with a cancellation token, skipped if its id is
 * already stored, written to file and reported by a notification. Both background paths show a
 * loading dialog. Its session comes from the OpenedDialog and ClosedDialog callbacks, and the
 * paths close it in finally blocks through a dispatcher captured beforehand. IsReading and
 * IsReadingRecord let NavigatedTo reopen the matching dialog mid-read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Datasuite.Mapping;
using Datasuite.Models;
using Datasuite.ObservableDictionary;
using Datasuite.Properties;
using Datasuite.Services;
using Datasuite.Services.NotificationService;
using Datasuite.ViewModels.Dialogs;
using Datasuite.Views;
using Datasuite.Views.Dialogs;
using Datasuite.Views.Navigation;
using GalaSoft.MvvmLight.Command;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.ReadMeasurement;
using MitaTix.Shared.Entities;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Localization;
using MaterialDesignThemes.Wpf;
using NLog;
using JetBrains.Annotations;

namespace Datasuite.ViewModels
{
    public class ReadDataViewModel : IViewModel, INotifyPropertyChanged
    {
        private readonly IReadMeasurement _readMeasurement;
        private readonly IMeasurementFileService _fileService;
        private readonly IChannelProvider _channelProvider;
        private readonly IViewNavigationService _navigationService;

        private readonly INotificationService _notificationService;
        private readonly IChannelNameService _channelNameService;

        private readonly IMapping<Dictionary<ChannelType, string>, ObservableDictionary<ChannelType, string>> _dictMapper;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private ObservableCollection<MeasurementFileFormatHeader> _tableOfContent;
        private ObservableDictionary<ChannelType, string> _channelNames;
        private ObservableCollection<string> _localRecordIds;
        private bool _isReading;
        private bool _isReadingRecord;
        /// <summary>
        /// Shared by the record reads and the loading dialog that can cancel them; ReadDataRecords
        /// disposes and replaces it after each run, so a cancel never carries over to the next run.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set by OpenedDialog and cleared by ClosedDialog; the background finally blocks and
        /// NavigatedFrom read it to close whichever dialog is open.
        /// </summary>
        private DialogSession _dialogSession;


        public ReadDataViewModel(IReadMeasurement readMeasurement, IMeasurementFileService fileService, IChannelProvider channelProvider, IViewNavigationService navigationService, INotificationService notificationService, IChannelNameService channelNameService, IMapping<Dictionary<ChannelType, string>, ObservableDictionary<ChannelType, string>> dictMapper)
        {
            _readMeasurement = readMeasurement;
            _fileService = fileService;
            _channelProvider = channelProvider;
            _navigationService = navigationService;
            _notificationService = notificationService;
            _channelNameService = channelNameService;
            _dictMapper = dictMapper;

            IsReading = false;
            _cancellationTokenSource = new CancellationTokenSource();
            LocalRecordIds = new ObservableCollection<string>();
            // A change of device drops the cached table of contents, so the next NavigatedTo reads
            // it again from the new device.
            ConnectedDevices.Instance.SelectedDeviceChanged += (sender, args) => { TableOfContent = null; };
        }

        public string Title => Resources.Title_ReadRecordsFromDevice;
        public ViewModelType ViewModelType => ViewModelType.DeviceBased;

        public ICommand RefreshTableOfContentCommand
        {
            // Each read of these command properties creates a new RelayCommand;
            // ReadDataRecordsCommand passes the selected headers as an untyped parameter that
            // ReadDataRecords checks.
            get { return new RelayCommand(ReadTableOfContent); }
        }

        public ICommand ReadDataRecordsCommand
        {
            get { return new RelayCommand<object>(ReadDataRecords); }
        }

        public ICommand ShowDataRecordCommand
        {
            get { return new RelayCommand<string>(NavigateToRecord); }
        }

        public ObservableCollection<MeasurementFileFormatHeader> TableOfContent
        {
            get => _tableOfContent;
            set
            {
                // Equals on two collections compares instances here, so assigning the same
                // collection raises nothing, while a freshly read one always raises the events.
                if (Equals(_tableOfContent, value))
                {
                    return;
                }
                _tableOfContent = value;
                // LocalRecordsOnDevice is derived from this collection, so its change is announced
                // too.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LocalRecordsOnDevice)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TableOfContent)));
            }
        }

        public ObservableDictionary<ChannelType, string> ChannelNames
        {
            get => _channelNames;
            private set
            {
                if (Equals(_channelNames, value))
                {
                    return;
                }
                _channelNames = value;
                // Bindings on TableOfContent and LocalRecordsOnDevice are told to re-read as well
                // once the channel names change.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TableOfContent)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LocalRecordsOnDevice)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ChannelNames)));
            }
        }

        private ObservableCollection<string> LocalRecordIds
        {
            get => _localRecordIds;
            set
            {
                if (Equals(_localRecordIds, value))
                {
                    return;
                }

                _localRecordIds = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LocalRecordsOnDevice)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LocalRecordIds)));
            }
        }

        public List<string> LocalRecordsOnDevice
        {
            // Keeps table-of-contents order and only ids also stored locally: device ids A, B, C
            // with local ids B, D give [B]. A null table gives an empty list, and each read builds
            // a new list.
            get => TableOfContent == null ? new List<string>() :
                TableOfContent.Select(y => y.RecordId)
                    .Where(x => LocalRecordIds.Contains(x))
                    .ToList();
        }

        /// <summary>
        /// IsReading covers both the table-of-contents read and record reads, IsReadingRecord only
        /// the latter; NavigatedTo uses the pair to pick which dialog to show again. Both are set
        /// from background tasks, so PropertyChanged is raised off the UI thread.
        /// </summary>
        private bool IsReading
        {
            get => _isReading;
            set
            {
                if (_isReading == value) return;
                _isReading = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsReading)));
            }
        }

        private bool IsReadingRecord
        {
            get => _isReadingRecord;
            set
            {
                if (_isReadingRecord == value) return;
                _isReadingRecord = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsReadingRecord)));
            }
        }

        private void VisualizeRecord(string recordId)
        {
            _navigationService.NavigateTo(ViewTypes.Visualize, recordId);
        }

        private async void ReadDataRecords(object headers)
        {
            // Only a list parameter starts a read; anything else leaves the method with no dialog
            // and no state change.
            if (headers is IList<object> headersList)
            {
                // The dialog view model gets the shared token source and the record count, and
                // follows progress through the ProgressChanged subscription that the finally block
                // removes.
                var viewModel = new LoadingDialogViewModel(Resources.Label_ReadingSelectedRecord, _cancellationTokenSource, headersList.Count, true);
                _readMeasurement.ProgressChanged += viewModel.ProgressChanged;
                var view = new LoadingDialog() { DataContext = viewModel };
                // Captured on the calling thread so the background task can later send the message
                // and close the dialog on it.
                var dispatcher = Dispatcher.CurrentDispatcher;
                // The dialog is not awaited, so reading starts while it is open; OpenedDialog
                // records its session.
                var _ = DialogHost.Show(view, Globals.ContentDialog, OpenedDialog, ClosedDialog);
                // The task gets no token, so a cancel pressed before it starts still runs its
                // finally. Each record read receives the token, so a read that is already running
                // can also be stopped.
                await Task.Factory.StartNew(() =>
                {
                    IsReading = true;
                    IsReadingRecord = true;
                    try
                    {
                        using (new CommunicationHandler(ViewTypes.ReadData))
                        {
                            var current = 0;
                            foreach (var header in headersList)
                            {
                                // current is incremented before the call, so three headers report
                                // as 1/3, 2/3 and 3/3. A record's errors are handled inside the
                                // call and the loop goes on; only a cancellation escapes and ends
                                // the loop.
                                ReadAndStoreSingleRecordFromDevice(header as MeasurementFileFormatHeader, ++current, headersList.Count);
                                viewModel.NextItem();
                            }
                        }
                    }
                    catch (OperationCanceledException e)
                    {
                        // Reached when a record read is cancelled; headers after the cancelled one
                        // are not read.
                        Logger.Info(e, Resources.Message_ReadingCanceled);
                        _notificationService.ShowInformation(Resources.Message_ReadingCanceled);
                    }
                    catch (Exception e)
                    {
                        // Catches what the per-record handling lets through apart from
                        // cancellation, for example an exception from the CommunicationHandler or
                        // from the dialog's NextItem.
                        Logger.Error(e, $"Error while reading Record from device: Name: {ConnectedDevices.Instance.SelectedDevice.DeviceInfo.Name}, Id: {ConnectedDevices.Instance.SelectedDevice.Id}");
                        _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                    }
                    finally
                    {
                        // Reloads the stored ids so records saved in this run count as local, then
                        // sends the number of selected headers through the messenger on the UI
                        // thread.
                        LocalRecordIds = new ObservableCollection<string>(_fileService.ReadAllRecordIds());
                        dispatcher.Invoke(() => GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(headersList.Count, Globals.MessengerDataRecordsChanged));
                        // The used source may already be cancelled, so a fresh one is made for the
                        // next run.
                        _cancellationTokenSource.Dispose();
                        _cancellationTokenSource = new CancellationTokenSource();
                        IsReading = false;
                        IsReadingRecord = false;
                        _readMeasurement.ProgressChanged -= viewModel.ProgressChanged;
                        // OpenedDialog sets the session and ClosedDialog clears it, both on the UI
                        // thread, so the session is taken once here. Closing is marshalled to the
                        // UI thread, and the IsEnded check covers a dialog that has already ended.
                        // The field is cleared only if no newer dialog has taken it since.
                        var session = _dialogSession;
                        if (session != null)
                        {
                            dispatcher.Invoke(() =>
                            {
                                if (!session.IsEnded)
                                {
                                    session.Close(true);
                                }
                            });
                            Interlocked.CompareExchange(ref _dialogSession, null, session);
                        }
                    }
                });
            }
        }

        private void ReadAndStoreSingleRecordFromDevice(MeasurementFileFormatHeader header, int current, int max)
        {

            try
            {
                // Records whose id is already among the stored ids are skipped with a notice that
                // keeps the position count.
                if (LocalRecordIds.Contains(header.RecordId))
                {
                    _notificationService.ShowInformation($"{Resources.Label_AlreadyReadRecordSkipped} ({current}/{max})");
                    return;
                }
                // The read gets the shared token, so a cancel from the dialog stops it with an
                // OperationCanceledException.
                var record = _readMeasurement.ReadSingleMeasurement(ConnectedDevices.Instance.SelectedDevice, header, GetTimezone(), _cancellationTokenSource.Token);
                // The origin is set before writing, so the stored file carries it.
                record.Header.CreationOrigin = Origin.KolibriDesktop;
                _fileService.WriteToFile(record);

                // Clicking the notification opens the saved record in the visualization view.
                _notificationService.ShowClickSuccess($"{Resources.Message_RecordSuccessfullyReadAndSaved} ({current}/{max})",
                    Resources.Toast_ClickToShow,
                    x => VisualizeRecord(record.Header.RecordId));
            }
            catch (OperationCanceledException)
            {
                // Rethrown so the loop in ReadDataRecords stops instead of counting the cancel as
                // a failed record.
                throw;
            }
            catch (System.IO.IOException e)
            {
                // This handler sits before the general Exception one, so file write errors get
                // their own message without a position count.
                Logger.Error(e, $"Error while saving record to file: Name: {ConnectedDevices.Instance.SelectedDevice.DeviceInfo.Name}, Id: {ConnectedDevices.Instance.SelectedDevice.Id}");
                _notificationService.ShowError(Resources.Notification_ErrorWhileWritingMeasurementToFile);
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Error while reading Record from device: Name: {ConnectedDevices.Instance.SelectedDevice.DeviceInfo.Name}, Id: {ConnectedDevices.Instance.SelectedDevice.Id}");
                _notificationService.ShowError($"{Resources.Error_ErrorWhileReadingFromDevice} ({current}/{max})");
            }
        }

        /// <summary>
        /// Both callbacks run when DialogHost opens or closes a dialog shown by this class, keeping
        /// _dialogSession pointed at the open one.
        /// </summary>
        private void ClosedDialog(object sender, DialogClosingEventArgs eventargs)
        {
            _dialogSession = null;
        }

        private void OpenedDialog(object sender, DialogOpenedEventArgs args)
        {
            _dialogSession = args.Session;
        }

        public void NavigatedTo()
        {
            // A read still running from an earlier visit keeps the flags set, so the matching
            // dialog is shown again on return.
            if (IsReading)
            {
                var dialog = new LoadingDialog();
                if (IsReadingRecord)
                {
                    // This dialog view model gets no record count, but it shares the current token
                    // source, so cancelling here stops the running read.
                    var viewModel = new LoadingDialogViewModel(Resources.Label_ReadingSelectedRecord, _cancellationTokenSource, true);
                    _readMeasurement.ProgressChanged += viewModel.ProgressChanged;
                    // Removed when this dialog leaves the screen, so repeated visits leave no handlers.
                    dialog.Unloaded += (sender, args) => _readMeasurement.ProgressChanged -= viewModel.ProgressChanged;
                    dialog.DataContext = viewModel;
                }
                else
                {
                    dialog.DataContext = new LoadingDialogViewModel(Resources.Label_ReadingTableOfContent);
                }
                DialogHost.Show(dialog, Globals.ContentDialog, OpenedDialog, ClosedDialog);
            }
            else if (TableOfContent == null)
            {
                // Reached on the first visit and after a device change has cleared the table.
                ReadTableOfContent();
            }
        }

        public void NavigatedFrom()
        {
            // Closing the dialog does not stop a background read; IsReading stays set, so
            // NavigatedTo shows a dialog again on the next visit.
            if (_dialogSession != null && !_dialogSession.IsEnded)
            {
                _dialogSession.Close();
            }
        }

        private void NavigateToRecord(string recordId)
        {
            _navigationService.NavigateTo(ViewTypes.Visualize, recordId);
        }

        private string GetTimezone()
        {
            // Devices that IsIotDevice accepts get UTC; others use the configured IANA name, or
            // the local system's IANA name when that setting is null.
            return DeviceTypes.IsIotDevice(ConnectedDevices.Instance.SelectedDevice.DeviceInfo.DeviceType)
                    ? "UTC"
                    : Settings.Default?.IanaTimeZoneName ?? DateTimeHelper.GetLocalSystemIanaTimeZoneName();
        }

        private void ReadTableOfContent()
        {
            var view = new LoadingDialog { DataContext = new LoadingDialogViewModel(Resources.Label_ReadingTableOfContent) };
            // Taken before Task.Run, so it is the caller's dispatcher, used to show and close the
            // dialog from the task.
            var dispatcher = Dispatcher.CurrentDispatcher;
            Task.Run(() =>
            {
                // Invoke blocks until the dialog is shown on the UI thread, so reading starts only
                // afterwards.
                dispatcher.Invoke(() =>  DialogHost.Show(view, Globals.ContentDialog, OpenedDialog, ClosedDialog));

                IsReading = true;
                try
                {
                    try
                    {
                        using (new CommunicationHandler(ViewTypes.ReadData))
                        {
                            // Channel types are read from the device once and kept on its
                            // DeviceInfo, so later reads reuse them.
                            if (ConnectedDevices.Instance.SelectedDevice.DeviceInfo.ChannelTypes == null)
                            {
                                ConnectedDevices.Instance.SelectedDevice.DeviceInfo.ChannelTypes = _channelProvider.ReadAvailableChannelsFromDevice(ConnectedDevices.Instance.SelectedDevice);
                            }
                            TableOfContent = _readMeasurement.ReadTableOfContent(ConnectedDevices.Instance.SelectedDevice, GetTimezone());
                        }
                        // Channel names and local ids load after the CommunicationHandler is
                        // disposed, and are skipped when the table read throws.
                        ChannelNames = _dictMapper.Map(_channelNameService.GetChannelNames(ConnectedDevices.Instance.SelectedDevice));
                        LocalRecordIds = new ObservableCollection<string>(_fileService.ReadAllRecordIds().ToList());
                    }
                    catch (Exception e)
                    {
                        // Any failure is logged and shown; the flag and the dialog are still reset
                        // in the finally block.
                        Logger.Warn(e, $"Error while reading Table of content from device: Name: {ConnectedDevices.Instance.SelectedDevice.DeviceInfo.Name}, Id: {ConnectedDevices.Instance.SelectedDevice.Id}");
                        _notificationService.ShowError(Resources.Error_ErrorWhileReadingFromDevice);
                    }
                }
                finally
                {
                    // Only IsReading is cleared, since this path never sets IsReadingRecord.
                    IsReading = false;
                    // Taken once, as in ReadDataRecords, so a dialog closed meanwhile on the UI
                    // thread neither throws here nor costs a newer dialog its session.
                    var session = _dialogSession;
                    if (session != null)
                    {
                        dispatcher.Invoke(() =>
                        {
                            if (!session.IsEnded)
                            {
                                session.Close(true);
                            }
                        });
                        Interlocked.CompareExchange(ref _dialogSession, null, session);
                    }
                }
            });
        }

        #region INotifyPropertyChanged implementation

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises the <see cref="PropertyChanged"/> event.</summary>
        /// <param name="eventArgs">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the handler first means a subscriber removed on another thread between the
            // check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
