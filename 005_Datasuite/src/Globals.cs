/*
 * Static, read-only constants and lists used across the program: dialog host and messenger
 * identifiers, folder and file paths, device names and types, interval unit names, record naming
 * rules, state tracker ids and culture names. The paths are built once, when the class is first
 * touched. They come from the user's documents folder, the local application data folder and the
 * program's base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MitaTix.Shared.Entities.Device;

namespace Datasuite
{
    /// <summary>
    /// Names, paths and lists that several parts of the program share.
    /// </summary>
    public static class Globals
    {
        // Identifiers of the DialogHosts in the main window
        public const string RootDialog = "RootDialog";
        public const string ContentDialog = "ContentDialog";

        // Messenger tokens
        public const string MessengerConfigWritten = "ConfigWritten";
        public const string MessengerNewDataRecord = "NewDataRecord";
        public const string MessengerDataRecordsChanged = "DataRecordsChanged";

        // Paths
        public static readonly string DataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GARVIZA", "KolibriDesktop");
        /// <summary>
        /// Records and reports both sit beneath the data folder, so changing that folder moves
        /// both.
        /// </summary>
        public static readonly string RecordSavePath = Path.Combine(DataPath, "Records");
        public static readonly string ReportPath = Path.Combine(DataPath, "Report");
        /// <summary>
        /// Logs go under the local application data folder, apart from the data folder, and the log
        /// file name is kept as a separate constant.
        /// </summary>
        public static readonly string LogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Datasuite", "Logs");
        public const string LogFileName = "Datasuite.log";
        /// <summary>
        /// The logo and the report template are read from a Resources folder beside the program, so
        /// both must ship with it.
        /// </summary>
        public static readonly string LogoPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Logo.jpg");
        public static readonly string OverflowReportTemplate = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "OverflowSummaryReportTemplate.docx");
        public const string PngFileExtension = ".png";

        // Devices
        public static readonly List<string> SupportedDevicesList = new List<string> { "LEO Record", "LEO 5", "DCX-22", "DCX-18 ECO", "DCX-22 AA", "DCX-CTD" };
        public static readonly List<string> UnsupportedDevicesList = new List<string> { "LEO 2", "DIOR", "PR-46", "PAA-36XW", "PA-46" };
        public static readonly List<string> SupportedConverterList = new List<string> { "GSM-1", "GSM-2", "GSM-3", "ARC-1", "ADT-1" };
        /// <summary>
        /// This set holds 13 device types, while the supported device and converter name lists hold
        /// 11 names together, so a check by type and a check by name can give different answers.
        /// </summary>
        public static readonly HashSet<DeviceType> SupportedDeviceTypes = new HashSet<DeviceType>
        {
            DeviceType.LeoRecord, DeviceType.Leo5, DeviceType.DCX22, DeviceType.DCX18ECO, DeviceType.DCX22AA, DeviceType.DCX_CTD,
            DeviceType.GSM1, DeviceType.GSM2, DeviceType.GSM3, DeviceType.ARC1, DeviceType.ARC1_lora, DeviceType.ADT1, DeviceType.ADT1_cellular
        };

        // Interval units of the live measurement
        public const string Days = "days";
        public const string Hours = "hours";
        public const string Minutes = "minutes";
        public const string Seconds = "seconds";
        public const string Milliseconds = "milliseconds";

        // Records
        /// <summary>A live record named "DebugImport:&lt;record id&gt;" replays that stored record.</summary>
        public const string DebugImport = "DebugImport:";
        public const string LiveDataRecordNamePrefix = "Live";
        /// <summary>
        /// This format gives 17 digits: four for the year, two each for month, day, hour, minute
        /// and second, and three for milliseconds. As text, such ids therefore sort in time order.
        /// </summary>
        public const string RecordIdDatetimeFormat = "yyyyMMddHHmmssfff";
        public const string DefaultExportFileName = "Export";
        /// <summary>
        /// File dialog filter of description and pattern separated by '|'; here one pair covers
        /// both extensions, with the patterns split by ';'.
        /// </summary>
        public const string GarvizaFilesFilter = "Records (*.dx5;*.json)|*.dx5;*.json";

        // Links
        public const string DeviceManagerCommand = "devmgmt.msc";
        public const string LinkToGsmSetup = "https://example.com/gsm-setup";
        public const string MailToKolibriSupport = "mailto:support@example.com";

        /// <summary>
        /// Choices for the number of decimals shown, 0 through 6.
        /// </summary>
        public static readonly int[] SettingsAmountOfDecimals = { 0, 1, 2, 3, 4, 5, 6 };

        // Jot ids
        public const string StateTrackerLiveDataSettings = "LiveDataSettings";
        public const string StateTrackerMeasurementTable = "MeasurementTable";
        public const string StateTrackerReportParameters = "ReportParameters";
        public const string StateTrackerEventConfiguration = "EventConfiguration";

        // Culture names, matched with Name.Contains
        public const string CultureGerman = "de-DE";
        public const string CultureEnglish = "en-US";
        public const string CultureDutch = "nl-NL";
        public const string CultureFrench = "fr-FR";
        public const string CultureItalian = "it-IT";
        public const string CultureSpanish = "es-ES";
        public const string CulturePolish = "pl-PL";
        public const string CultureRussian = "ru-RU";
        public const string CultureJapan = "ja-JP";
        public const string CultureMandarin = "zh-CN";
    }
}
