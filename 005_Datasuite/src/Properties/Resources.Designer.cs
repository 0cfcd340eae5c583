using System.Globalization;
using System.Resources;

namespace Datasuite.Properties
{
    /// <summary>
    /// The program's texts, read from Resources.resx for the current UI culture.
    /// </summary>
    public class Resources
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Datasuite.Properties.Resources", typeof(Resources).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string Button_ActivateExpertMode => ResourceManager.GetString("Button_ActivateExpertMode", Culture);
        public static string Button_Cancel => ResourceManager.GetString("Button_Cancel", Culture);
        public static string Button_ConfigureDevice => ResourceManager.GetString("Button_ConfigureDevice", Culture);
        public static string Button_Confirm => ResourceManager.GetString("Button_Confirm", Culture);
        public static string Button_ExpertModeCancel => ResourceManager.GetString("Button_ExpertModeCancel", Culture);
        public static string Button_ExpertModeContinue => ResourceManager.GetString("Button_ExpertModeContinue", Culture);
        public static string Button_ReadDataRecords => ResourceManager.GetString("Button_ReadDataRecords", Culture);
        public static string Button_StartMeasurement => ResourceManager.GetString("Button_StartMeasurement", Culture);
        public static string Dialog_ReadingConfigFromDevice => ResourceManager.GetString("Dialog_ReadingConfigFromDevice", Culture);
        public static string Dialog_WritingConfigToDevice => ResourceManager.GetString("Dialog_WritingConfigToDevice", Culture);
        public static string Enum_CannotConnectToPort => ResourceManager.GetString("Enum_CannotConnectToPort", Culture);
        public static string Enum_DeviceFound => ResourceManager.GetString("Enum_DeviceFound", Culture);
        public static string Enum_NoDeviceFound => ResourceManager.GetString("Enum_NoDeviceFound", Culture);
        public static string Enum_SearchStopped => ResourceManager.GetString("Enum_SearchStopped", Culture);
        public static string Enum_Searching => ResourceManager.GetString("Enum_Searching", Culture);
        public static string Error_CouldNotWriteInvalidValidation => ResourceManager.GetString("Error_CouldNotWriteInvalidValidation", Culture);
        public static string Error_ErrorWhileReadingFromDevice => ResourceManager.GetString("Error_ErrorWhileReadingFromDevice", Culture);
        public static string Error_ErrorWhileSyncTime => ResourceManager.GetString("Error_ErrorWhileSyncTime", Culture);
        public static string Error_ErrorWhileWritingToDevice => ResourceManager.GetString("Error_ErrorWhileWritingToDevice", Culture);
        public static string Exception_ExportFailed => ResourceManager.GetString("Exception_ExportFailed", Culture);
        public static string Exception_ExportFailedMessage => ResourceManager.GetString("Exception_ExportFailedMessage", Culture);
        public static string FileName_KolibriReportDocxFileName => ResourceManager.GetString("FileName_KolibriReportDocxFileName", Culture);
        public static string Label_ActiateExpertModeText => ResourceManager.GetString("Label_ActiateExpertModeText", Culture);
        public static string Label_ActualFormat => ResourceManager.GetString("Label_ActualFormat", Culture);
        public static string Label_AlreadyReadRecordSkipped => ResourceManager.GetString("Label_AlreadyReadRecordSkipped", Culture);
        public static string Label_BatteryGood => ResourceManager.GetString("Label_BatteryGood", Culture);
        public static string Label_BatteryLow => ResourceManager.GetString("Label_BatteryLow", Culture);
        public static string Label_ClickToRestartAndApply => ResourceManager.GetString("Label_ClickToRestartAndApply", Culture);
        public static string Label_Conductivity => ResourceManager.GetString("Label_Conductivity", Culture);
        public static string Label_Day => ResourceManager.GetString("Label_Day", Culture);
        public static string Label_Days => ResourceManager.GetString("Label_Days", Culture);
        public static string Label_DeviceStartsRecordIn => ResourceManager.GetString("Label_DeviceStartsRecordIn", Culture);
        public static string Label_Flow => ResourceManager.GetString("Label_Flow", Culture);
        public static string Label_Force => ResourceManager.GetString("Label_Force", Culture);
        public static string Label_Hour => ResourceManager.GetString("Label_Hour", Culture);
        public static string Label_Hours => ResourceManager.GetString("Label_Hours", Culture);
        public static string Label_Length => ResourceManager.GetString("Label_Length", Culture);
        public static string Label_LocalTime => ResourceManager.GetString("Label_LocalTime", Culture);
        public static string Label_LocalTimezone => ResourceManager.GetString("Label_LocalTimezone", Culture);
        public static string Label_MemoryFullAfter => ResourceManager.GetString("Label_MemoryFullAfter", Culture);
        public static string Label_Minute => ResourceManager.GetString("Label_Minute", Culture);
        public static string Label_Minutes => ResourceManager.GetString("Label_Minutes", Culture);
        public static string Label_Pressure => ResourceManager.GetString("Label_Pressure", Culture);
        public static string Label_ProcessingFileXOfY => ResourceManager.GetString("Label_ProcessingFileXOfY", Culture);
        public static string Label_ReadingSelectedRecord => ResourceManager.GetString("Label_ReadingSelectedRecord", Culture);
        public static string Label_ReadingTableOfContent => ResourceManager.GetString("Label_ReadingTableOfContent", Culture);
        public static string Label_Second => ResourceManager.GetString("Label_Second", Culture);
        public static string Label_Seconds => ResourceManager.GetString("Label_Seconds", Culture);
        public static string Label_Success => ResourceManager.GetString("Label_Success", Culture);
        public static string Label_SuccessfullyExportetTo => ResourceManager.GetString("Label_SuccessfullyExportetTo", Culture);
        public static string Label_Temperature => ResourceManager.GetString("Label_Temperature", Culture);
        public static string Label_Voltage => ResourceManager.GetString("Label_Voltage", Culture);
        public static string Label_Volume => ResourceManager.GetString("Label_Volume", Culture);
        public static string Message_ChangesSaved => ResourceManager.GetString("Message_ChangesSaved", Culture);
        public static string Message_ChartToPngFailed => ResourceManager.GetString("Message_ChartToPngFailed", Culture);
        public static string Message_DocumentCreationFailed => ResourceManager.GetString("Message_DocumentCreationFailed", Culture);
        public static string Message_ReadingCanceled => ResourceManager.GetString("Message_ReadingCanceled", Culture);
        public static string Message_RecordSuccessfullyReadAndSaved => ResourceManager.GetString("Message_RecordSuccessfullyReadAndSaved", Culture);
        public static string Message_RecordSuccessfullySaved => ResourceManager.GetString("Message_RecordSuccessfullySaved", Culture);
        public static string Message_ReportCreated => ResourceManager.GetString("Message_ReportCreated", Culture);
        public static string Message_UnableToSyncTimeDeviceIsRecording => ResourceManager.GetString("Message_UnableToSyncTimeDeviceIsRecording", Culture);
        public static string Notificaion_Welcome => ResourceManager.GetString("Notificaion_Welcome", Culture);
        public static string Notification_CalibrationFactorySettingsSuccesful => ResourceManager.GetString("Notification_CalibrationFactorySettingsSuccesful", Culture);
        public static string Notification_DeviceZeroSuccessful => ResourceManager.GetString("Notification_DeviceZeroSuccessful", Culture);
        public static string Notification_ErrorWhileReadingLocalRecords => ResourceManager.GetString("Notification_ErrorWhileReadingLocalRecords", Culture);
        public static string Notification_ErrorWhileWritingMeasurementToFile => ResourceManager.GetString("Notification_ErrorWhileWritingMeasurementToFile", Culture);
        public static string Report_DeviceName => ResourceManager.GetString("Report_DeviceName", Culture);
        public static string Report_DeviceType => ResourceManager.GetString("Report_DeviceType", Culture);
        public static string Report_End => ResourceManager.GetString("Report_End", Culture);
        public static string Report_ReportName => ResourceManager.GetString("Report_ReportName", Culture);
        public static string Report_SerialNumber => ResourceManager.GetString("Report_SerialNumber", Culture);
        public static string Report_Start => ResourceManager.GetString("Report_Start", Culture);
        public static string Title_ChooseDataRecord => ResourceManager.GetString("Title_ChooseDataRecord", Culture);
        public static string Title_Colibri => ResourceManager.GetString("Title_Colibri", Culture);
        public static string Title_Conductivity => ResourceManager.GetString("Title_Conductivity", Culture);
        public static string Title_Configuration => ResourceManager.GetString("Title_Configuration", Culture);
        public static string Title_ConnectedDevices => ResourceManager.GetString("Title_ConnectedDevices", Culture);
        public static string Title_Convert => ResourceManager.GetString("Title_Convert", Culture);
        public static string Title_DeviceCalibration => ResourceManager.GetString("Title_DeviceCalibration", Culture);
        public static string Title_DeviceIdentity => ResourceManager.GetString("Title_DeviceIdentity", Culture);
        public static string Title_DeviceTime => ResourceManager.GetString("Title_DeviceTime", Culture);
        public static string Title_EventRecording => ResourceManager.GetString("Title_EventRecording", Culture);
        public static string Title_Export => ResourceManager.GetString("Title_Export", Culture);
        public static string Title_GeneralRecordingConfig => ResourceManager.GetString("Title_GeneralRecordingConfig", Culture);
        public static string Title_Help => ResourceManager.GetString("Title_Help", Culture);
        public static string Title_IntervalRec => ResourceManager.GetString("Title_IntervalRec", Culture);
        public static string Title_LiveData => ResourceManager.GetString("Title_LiveData", Culture);
        public static string Title_ReadRecordsFromDevice => ResourceManager.GetString("Title_ReadRecordsFromDevice", Culture);
        public static string Title_RecordingConfiguration => ResourceManager.GetString("Title_RecordingConfiguration", Culture);
        public static string Title_Settings => ResourceManager.GetString("Title_Settings", Culture);
        public static string Title_Visualize => ResourceManager.GetString("Title_Visualize", Culture);
        public static string Title_WaterConfiguration => ResourceManager.GetString("Title_WaterConfiguration", Culture);
        public static string Toast_ClickToShow => ResourceManager.GetString("Toast_ClickToShow", Culture);
        public static string Update_ClickToInstall => ResourceManager.GetString("Update_ClickToInstall", Culture);
        public static string Update_NewUpdateFound => ResourceManager.GetString("Update_NewUpdateFound", Culture);
        public static string Validation_AChannelMustBeActive => ResourceManager.GetString("Validation_AChannelMustBeActive", Culture);
        public static string Validation_BarometricChannelMustBeDifferent => ResourceManager.GetString("Validation_BarometricChannelMustBeDifferent", Culture);
        public static string Validation_DensityMustBeBiggerZero => ResourceManager.GetString("Validation_DensityMustBeBiggerZero", Culture);
        public static string Validation_DeviceCommentMustBeShorter384 => ResourceManager.GetString("Validation_DeviceCommentMustBeShorter384", Culture);
        public static string Validation_DeviceNameMustBeShorter64 => ResourceManager.GetString("Validation_DeviceNameMustBeShorter64", Culture);
        public static string Validation_GainMustBeBetween => ResourceManager.GetString("Validation_GainMustBeBetween", Culture);
        public static string Validation_GravityMustBeBiggerZero => ResourceManager.GetString("Validation_GravityMustBeBiggerZero", Culture);
        public static string Validation_IntervalMustBe100Milliseconds => ResourceManager.GetString("Validation_IntervalMustBe100Milliseconds", Culture);
        public static string Validation_IntervalMustBeBigger0 => ResourceManager.GetString("Validation_IntervalMustBeBigger0", Culture);
        public static string Validation_IntervalMustBeShorter24Hours => ResourceManager.GetString("Validation_IntervalMustBeShorter24Hours", Culture);
        public static string Validation_IntervalMustBeShorterThan18h12m16s => ResourceManager.GetString("Validation_IntervalMustBeShorterThan18h12m16s", Culture);
        public static string Validation_InvalidConductivityRange => ResourceManager.GetString("Validation_InvalidConductivityRange", Culture);
        public static string Validation_MeasurementsForAverageMustBeBetween1And255 => ResourceManager.GetString("Validation_MeasurementsForAverageMustBeBetween1And255", Culture);
        public static string Validation_MeasurementsForAverageMustBeSmallerThanInterval => ResourceManager.GetString("Validation_MeasurementsForAverageMustBeSmallerThanInterval", Culture);
        public static string Validation_SecondaryIntervalCantBeActiveWhileEvent => ResourceManager.GetString("Validation_SecondaryIntervalCantBeActiveWhileEvent", Culture);
        public static string Validation_SelectACalculationType => ResourceManager.GetString("Validation_SelectACalculationType", Culture);
        public static string Validation_UnknownCalculationType => ResourceManager.GetString("Validation_UnknownCalculationType", Culture);
        public static string Warn_ChartToPngFailed => ResourceManager.GetString("Warn_ChartToPngFailed", Culture);
        public static string Warn_DocumentCreationFailed => ResourceManager.GetString("Warn_DocumentCreationFailed", Culture);
        public static string Warn_GenerationReportFailed => ResourceManager.GetString("Warn_GenerationReportFailed", Culture);
    }
}
