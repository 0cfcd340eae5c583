/*
 * Wires the application's dependency container and exposes view models for lookup. The constructor
 * first points the common service locator at the SimpleIoc default container. It then registers
 * the data mappings, the services and the view models, in that order. Each public property
 * resolves its view model from that container on read. Every registration goes into the same
 * process-wide SimpleIoc.Default, so all locators and all consumers share one set of instances.
 */
using CommonServiceLocator;
using Datasuite.Mapping;
using Datasuite.Models.DataRecord;
using Datasuite.ObservableDictionary;
using Datasuite.Services;
using Datasuite.Services.ChartImage;
using Datasuite.Services.LiveData;
using Datasuite.Services.NotificationService;
using Datasuite.ViewModels.DeviceConfig;
using Datasuite.Views.Navigation;
using GalaSoft.MvvmLight.Ioc;
using MitaTix.Shared.DeviceCommunication.Calibration;
using MitaTix.Shared.DeviceCommunication.ChannelProvider;
using MitaTix.Shared.DeviceCommunication.ConfigurationModels;
using MitaTix.Shared.DeviceCommunication.DeviceConfiguration;
using MitaTix.Shared.DeviceCommunication.LiveMeasurement;
using MitaTix.Shared.DeviceCommunication.ReadDeviceInfos;
using MitaTix.Shared.DeviceCommunication.ReadDeviceStatus;
using MitaTix.Shared.DeviceCommunication.ReadMeasurement;
using MitaTix.Shared.DeviceCommunication.ReadMemory;
using MitaTix.Shared.DeviceCommunication.WaterLevel;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Validation;
using MitaTix.Shared.Export;
using MitaTix.Shared.WaterCalculation.Calibration;
using MitaTix.Shared.WaterCalculation.Compensation;
using MitaTix.Shared.WaterCalculation.RecordCalculation;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using System.Collections.Generic;
using Datasuite.Report;
using Datasuite.Update;

namespace Datasuite.ViewModels
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // Makes ServiceLocator.Current resolve to SimpleIoc.Default. Every property below goes
            // through ServiceLocator.Current, so this must run before any of them is read.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Services are registered before view models because ConnectDevicesViewModel is
            // created as soon as it is registered. Its constructor dependencies must already be
            // known to the container by then.
            RegisterMapping();
            RegisterServices();
            RegisterViewModels();
        }

        /// <summary>
        /// SimpleIoc builds a class on its first request and hands back that cached default
        /// instance afterwards. So repeated reads of a property return the same view model, not a
        /// new one.
        /// </summary>
        public MainViewModel Main => ServiceLocator.Current.GetInstance<MainViewModel>();
        public LiveDataViewModel LiveData => ServiceLocator.Current.GetInstance<LiveDataViewModel>();
        public VisualizeViewModel Visualize => ServiceLocator.Current.GetInstance<VisualizeViewModel>();
        public ReportViewModel Report => ServiceLocator.Current.GetInstance<ReportViewModel>();
        public ProgramDeviceViewModel ProgramDevice => ServiceLocator.Current.GetInstance<ProgramDeviceViewModel>();
        public ExportViewModel Export => ServiceLocator.Current.GetInstance<ExportViewModel>();
        public ConvertViewModel Convert => ServiceLocator.Current.GetInstance<ConvertViewModel>();
        public ChooseDataRecordViewModel ChooseDataRecord => ServiceLocator.Current.GetInstance<ChooseDataRecordViewModel>();
        public ConnectDevicesViewModel ConnectDevices => ServiceLocator.Current.GetInstance<ConnectDevicesViewModel>();
        public SettingsViewModel Settings => ServiceLocator.Current.GetInstance<SettingsViewModel>();
        public ReadDataViewModel ReadData => ServiceLocator.Current.GetInstance<ReadDataViewModel>();
        public DeviceInfoConfigurationViewModel DeviceInfoConfig => ServiceLocator.Current.GetInstance<DeviceInfoConfigurationViewModel>();
        public DeviceCalibrationViewModel DeviceCalibration => ServiceLocator.Current.GetInstance<DeviceCalibrationViewModel>();
        public DeviceTimeConfigurationViewModel DeviceTimeConfig => ServiceLocator.Current.GetInstance<DeviceTimeConfigurationViewModel>();
        public HelpViewModel Help => ServiceLocator.Current.GetInstance<HelpViewModel>();
        public StartViewModel Start => ServiceLocator.Current.GetInstance<StartViewModel>();
        public ReleaseNotesViewModel ReleaseNotes => ServiceLocator.Current.GetInstance<ReleaseNotesViewModel>();
        public GeneralRecordingConfigurationViewModel GeneralRecordingConfiguration => ServiceLocator.Current.GetInstance<GeneralRecordingConfigurationViewModel>();
        public IntervalRecordingConfigurationViewModel IntervalRecordingConfiguration => ServiceLocator.Current.GetInstance<IntervalRecordingConfigurationViewModel>();
        public EventRecordingConfigurationViewModel EventRecordingConfiguration => ServiceLocator.Current.GetInstance<EventRecordingConfigurationViewModel>();
        public WaterConfigurationViewModel WaterConfiguration => ServiceLocator.Current.GetInstance<WaterConfigurationViewModel>();
        public ConductivityConfigurationViewModel ConductivityConfiguration => ServiceLocator.Current.GetInstance<ConductivityConfigurationViewModel>();

        private void RegisterMapping()
        {
            SimpleIoc.Default.Register<IMapping<DataRecord, MeasurementFileFormat>, JsonMeasurementDtoMapping>();
            SimpleIoc.Default.Register<IMapping<MeasurementFileFormat, DataRecord>, DataRecordMapping>();
            // The concrete mapping is registered under its own type so both interface
            // registrations below can fetch it. That yields one shared instance.
            SimpleIoc.Default.Register<DictionaryToObservableMapping<ChannelType, string>>();
            // Both conversion directions resolve to the same DictionaryToObservableMapping object.
            // The factory asks for the concrete type, whose cached instance serves either
            // interface.
            SimpleIoc.Default.Register<IMapping<Dictionary<ChannelType, string>, ObservableDictionary<ChannelType, string>>>(() => SimpleIoc.Default.GetInstance<DictionaryToObservableMapping<ChannelType, string>>());
            SimpleIoc.Default.Register<IMapping<ObservableDictionary<ChannelType, string>, Dictionary<ChannelType, string>>>(() => SimpleIoc.Default.GetInstance<DictionaryToObservableMapping<ChannelType, string>>());
        }

        private void RegisterServices()
        {
            // The IsRegistered guard skips this block when a navigation service is already in the
            // shared container. An instance placed there earlier is kept instead of replaced. The
            // instance is built here, and the factory only returns it.
            if (!SimpleIoc.Default.IsRegistered<IViewNavigationService>()) {
                var navigationService = new ViewNavigationService();
                SimpleIoc.Default.Register<IViewNavigationService>(() => navigationService);
            }

            if (!SimpleIoc.Default.IsRegistered<ILogger>()) {
                // One logger with the category "Class library" is created here. Every consumer
                // that asks for ILogger receives that same object.
                var logger = new NLogLoggerFactory().CreateLogger("Class library");
                SimpleIoc.Default.Register<ILogger>(() => logger);
            }

            // These pairs have no factory. SimpleIoc constructs the class on first request,
            // filling its constructor parameters from the other registrations, and then caches it.
            // Their order among themselves therefore does not matter.
            SimpleIoc.Default.Register<IMeasurementFileService, MeasurementFileService>();
            SimpleIoc.Default.Register<ILiveMeasurementService, LiveMeasurementService>();
            SimpleIoc.Default.Register<IChartImageService, ChartImageService>();
            SimpleIoc.Default.Register<ILiveMeasurement, LiveMeasurement>();
            SimpleIoc.Default.Register<IReadMeasurement, ReadMeasurement>();
            SimpleIoc.Default.Register<IReadMemory, ReadMemory>();
            SimpleIoc.Default.Register<IChannelProvider, ChannelProvider>();
            SimpleIoc.Default.Register<IReadDeviceStatus, ReadDeviceStatus>();
            SimpleIoc.Default.Register<IReadDeviceInfos, ReadDeviceInfos>();
            SimpleIoc.Default.Register<IGeneralDeviceConfiguration, GeneralDeviceConfiguration>();
            SimpleIoc.Default.Register<IRecordingConfiguration, RecordingConfiguration>();
            SimpleIoc.Default.Register<IEventRecordingConfiguration, EventRecordingConfiguration>();
            SimpleIoc.Default.Register<IWaterConfiguration, WaterConfiguration>();
            SimpleIoc.Default.Register<IReportService, ReportService>();
            SimpleIoc.Default.Register<IDeviceRecordDuration, DeviceRecordDuration>();
            SimpleIoc.Default.Register<IUpdater, Updater>();
            SimpleIoc.Default.Register<IValidationErrorMessages, Datasuite.ViewModels.DeviceConfig.ValidationMessages.ValidationErrorMessages>();
            SimpleIoc.Default.Register<IEventValidationMessages, Datasuite.ViewModels.DeviceConfig.ValidationMessages.EventValidationMessages>();
            SimpleIoc.Default.Register<IReadRecordingStatusService, ReadRecordingStatusService>();
            SimpleIoc.Default.Register<IWaterLevel, WaterLevel>();
            SimpleIoc.Default.Register<IConductivityConfiguration, ConductivityConfiguration>();
            SimpleIoc.Default.Register<IImportService, ImportService>();
            SimpleIoc.Default.Register<IPressureCompensationService, PressureCompensationService>();
            SimpleIoc.Default.Register<IDeviceCalibration, DeviceCalibration>();
            SimpleIoc.Default.Register<ICalibrationCalculator, CalibrationCalculator>();
            SimpleIoc.Default.Register<IExportService, ExportService>();
            SimpleIoc.Default.Register<IEnvironment, AppEnvironment>();

            // Unlike the other services, NotificationService is built immediately and takes the
            // navigation service resolved here. The guarded navigation registration above
            // guarantees that this lookup finds an instance.
            if (!SimpleIoc.Default.IsRegistered<INotificationService>()) {
                var notificationService = new NotificationService(SimpleIoc.Default.GetInstance<IViewNavigationService>());
                SimpleIoc.Default.Register<INotificationService>(() => notificationService);
            }

            // The same guarded, build-once pattern keeps any channel name service already
            // registered. Otherwise every consumer shares the one created here.
            if (!SimpleIoc.Default.IsRegistered<IChannelNameService>()) {
                var channelNameService = new ChannelNameService();
                SimpleIoc.Default.Register<IChannelNameService>(() => channelNameService);
            }
        }

        /// <summary>
        /// Registration here only records the types, so most view models are built on their first
        /// property read. Their dependencies are looked up at that moment.
        /// </summary>
        private void RegisterViewModels()
        {
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<LiveDataViewModel>();
            SimpleIoc.Default.Register<VisualizeViewModel>();
            SimpleIoc.Default.Register<ReportViewModel>();
            SimpleIoc.Default.Register<ProgramDeviceViewModel>();
            SimpleIoc.Default.Register<ExportViewModel>();
            SimpleIoc.Default.Register<ConvertViewModel>();
            SimpleIoc.Default.Register<ChooseDataRecordViewModel>();
            // The true argument makes SimpleIoc create ConnectDevicesViewModel right away instead
            // of on first use. Its constructor therefore runs inside the ViewModelLocator
            // constructor.
            SimpleIoc.Default.Register<ConnectDevicesViewModel>(true);
            SimpleIoc.Default.Register<SettingsViewModel>();
            SimpleIoc.Default.Register<ReadDataViewModel>();
            SimpleIoc.Default.Register<HelpViewModel>();
            SimpleIoc.Default.Register<StartViewModel>();
            SimpleIoc.Default.Register<ReleaseNotesViewModel>();
            SimpleIoc.Default.Register<DeviceInfoConfigurationViewModel>();
            SimpleIoc.Default.Register<DeviceCalibrationViewModel>();
            SimpleIoc.Default.Register<DeviceTimeConfigurationViewModel>();
            SimpleIoc.Default.Register<GeneralRecordingConfigurationViewModel>();
            SimpleIoc.Default.Register<IntervalRecordingConfigurationViewModel>();
            SimpleIoc.Default.Register<EventRecordingConfigurationViewModel>();
            SimpleIoc.Default.Register<WaterConfigurationViewModel>();
            SimpleIoc.Default.Register<ConductivityConfigurationViewModel>();
        }

        public static void Cleanup()
        {
        }
    }
}
