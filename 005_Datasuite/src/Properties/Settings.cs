/*
 * Exposes the user's preferences as typed properties over the ApplicationSettingsBase store. Each
 * property reads and writes the inherited indexer under its own name, and its attributes set the
 * scope, the default text and, for object values, XML serialization. The Default instance is
 * shared by the whole program. A stored user.config value wins; otherwise the default text is
 * converted to the property type. Changed values stay in memory until the inherited Save method is
 * called.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using Datasuite.Models;
using MitaTix.Shared.Entities.Channel;

namespace Datasuite.Properties
{
    /// <summary>
    /// The user's settings, kept in user.config by the .NET settings provider.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// XML that XmlSerializer turns into a CustomUnit with empty short and full names, Factor 1
        /// and Offset 0. It is the start value of all nine custom unit settings, so editing it
        /// changes each of them for users who never stored their own.
        /// </summary>
        private const string CustomUnitDefault = "<CustomUnit><ShortName /><FullName /><Factor>1</Factor><Offset>0</Offset></CustomUnit>";

        /// <summary>
        /// Synchronized marks this settings object so that access to its values is locked across
        /// threads. The cast is valid because it returns the same instance it was given.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The default is empty, so code that uses this path must handle the case where no folder
        /// has been chosen yet.
        /// </summary>
        [UserScopedSetting][DefaultSettingValue("")]
        public string SaveRecordPath
        {
            // nameof keeps the key equal to the property name. That key is also the entry name in
            // user.config, so renaming a property loses the values users already stored under the
            // old name.
            get => (string)this[nameof(SaveRecordPath)];
            set => this[nameof(SaveRecordPath)] = value;
        }

        /// <summary>
        /// No DefaultSettingValue is given, so readers must expect no zone name until one has been
        /// saved.
        /// </summary>
        [UserScopedSetting]
        public string IanaTimeZoneName
        {
            get => (string)this[nameof(IanaTimeZoneName)];
            set => this[nameof(IanaTimeZoneName)] = value;
        }

        /// <summary>
        /// The default text goes through the CultureInfo type converter. FormatCulture and
        /// LanguageCulture are stored separately, so number and date formatting can differ from the
        /// UI language.
        /// </summary>
        [UserScopedSetting][DefaultSettingValue("(Default)")]
        public CultureInfo FormatCulture
        {
            get => (CultureInfo)this[nameof(FormatCulture)];
            set => this[nameof(FormatCulture)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("(Default)")]
        public CultureInfo LanguageCulture
        {
            get => (CultureInfo)this[nameof(LanguageCulture)];
            set => this[nameof(LanguageCulture)] = value;
        }

        /// <summary>
        /// Units are kept as name strings, not enum values. Each default must exactly match a name
        /// the reading code recognises.
        /// </summary>
        [UserScopedSetting][DefaultSettingValue("Bar")]
        public string PressureUnit
        {
            get => (string)this[nameof(PressureUnit)];
            set => this[nameof(PressureUnit)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("Degree Celsius")]
        public string TemperatureUnit
        {
            get => (string)this[nameof(TemperatureUnit)];
            set => this[nameof(TemperatureUnit)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("Meter")]
        public string LengthUnit
        {
            get => (string)this[nameof(LengthUnit)];
            set => this[nameof(LengthUnit)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("Millisiemens per centimeter")]
        public string ConductivityUnit
        {
            get => (string)this[nameof(ConductivityUnit)];
            set => this[nameof(ConductivityUnit)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("Cubic meter per second")]
        public string FlowUnit
        {
            get => (string)this[nameof(FlowUnit)];
            set => this[nameof(FlowUnit)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("Volt")]
        public string VoltageUnit
        {
            get => (string)this[nameof(VoltageUnit)];
            set => this[nameof(VoltageUnit)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("Newton")]
        public string ForceUnit
        {
            get => (string)this[nameof(ForceUnit)];
            set => this[nameof(ForceUnit)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("Cubic meter")]
        public string VolumeUnit
        {
            get => (string)this[nameof(VolumeUnit)];
            set => this[nameof(VolumeUnit)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("Square meter")]
        public string AreaUnit
        {
            get => (string)this[nameof(AreaUnit)];
            set => this[nameof(AreaUnit)] = value;
        }

        /// <summary>
        /// SettingsSerializeAs.Xml makes the provider use XmlSerializer both for the default text
        /// and for the stored value. CustomUnit must therefore stay XML-serializable with the
        /// element names used in CustomUnitDefault.
        /// </summary>
        [UserScopedSetting][DefaultSettingValue(CustomUnitDefault)][SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public CustomUnit CustomPressureUnitFactor
        {
            get => (CustomUnit)this[nameof(CustomPressureUnitFactor)];
            set => this[nameof(CustomPressureUnitFactor)] = value;
        }

        [UserScopedSetting][DefaultSettingValue(CustomUnitDefault)][SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public CustomUnit CustomTemperatureUnitFactor
        {
            get => (CustomUnit)this[nameof(CustomTemperatureUnitFactor)];
            set => this[nameof(CustomTemperatureUnitFactor)] = value;
        }

        [UserScopedSetting][DefaultSettingValue(CustomUnitDefault)][SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public CustomUnit CustomLengthUnitFactor
        {
            get => (CustomUnit)this[nameof(CustomLengthUnitFactor)];
            set => this[nameof(CustomLengthUnitFactor)] = value;
        }

        [UserScopedSetting][DefaultSettingValue(CustomUnitDefault)][SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public CustomUnit CustomConductivityUnitFactor
        {
            get => (CustomUnit)this[nameof(CustomConductivityUnitFactor)];
            set => this[nameof(CustomConductivityUnitFactor)] = value;
        }

        [UserScopedSetting][DefaultSettingValue(CustomUnitDefault)][SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public CustomUnit CustomFlowUnitFactor
        {
            get => (CustomUnit)this[nameof(CustomFlowUnitFactor)];
            set => this[nameof(CustomFlowUnitFactor)] = value;
        }

        [UserScopedSetting][DefaultSettingValue(CustomUnitDefault)][SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public CustomUnit CustomVoltageUnitFactor
        {
            get => (CustomUnit)this[nameof(CustomVoltageUnitFactor)];
            set => this[nameof(CustomVoltageUnitFactor)] = value;
        }

        [UserScopedSetting][DefaultSettingValue(CustomUnitDefault)][SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public CustomUnit CustomForceUnitFactor
        {
            get => (CustomUnit)this[nameof(CustomForceUnitFactor)];
            set => this[nameof(CustomForceUnitFactor)] = value;
        }

        [UserScopedSetting][DefaultSettingValue(CustomUnitDefault)][SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public CustomUnit CustomVolumeUnitFactor
        {
            get => (CustomUnit)this[nameof(CustomVolumeUnitFactor)];
            set => this[nameof(CustomVolumeUnitFactor)] = value;
        }

        [UserScopedSetting][DefaultSettingValue(CustomUnitDefault)][SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public CustomUnit CustomAreaUnitFactor
        {
            get => (CustomUnit)this[nameof(CustomAreaUnitFactor)];
            set => this[nameof(CustomAreaUnitFactor)] = value;
        }

        /// <summary>
        /// The text "2" is converted to int. Nothing here limits the range, so a negative or very
        /// large count is stored as given.
        /// </summary>
        [UserScopedSetting][DefaultSettingValue("2")]
        public int PressureDecimals
        {
            get => (int)this[nameof(PressureDecimals)];
            set => this[nameof(PressureDecimals)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("2")]
        public int TemperatureDecimals
        {
            get => (int)this[nameof(TemperatureDecimals)];
            set => this[nameof(TemperatureDecimals)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("2")]
        public int LengthDecimals
        {
            get => (int)this[nameof(LengthDecimals)];
            set => this[nameof(LengthDecimals)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("2")]
        public int ConductivityDecimals
        {
            get => (int)this[nameof(ConductivityDecimals)];
            set => this[nameof(ConductivityDecimals)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("2")]
        public int FlowDecimals
        {
            get => (int)this[nameof(FlowDecimals)];
            set => this[nameof(FlowDecimals)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("2")]
        public int VoltageDecimals
        {
            get => (int)this[nameof(VoltageDecimals)];
            set => this[nameof(VoltageDecimals)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("2")]
        public int ForceDecimals
        {
            get => (int)this[nameof(ForceDecimals)];
            set => this[nameof(ForceDecimals)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("2")]
        public int VolumeDecimals
        {
            get => (int)this[nameof(VolumeDecimals)];
            set => this[nameof(VolumeDecimals)] = value;
        }

        [UserScopedSetting][DefaultSettingValue("2")]
        public int AreaDecimals
        {
            get => (int)this[nameof(AreaDecimals)];
            set => this[nameof(AreaDecimals)] = value;
        }

        /// <summary>
        /// There is no default, so this list may be null until the program assigns one. It is
        /// serialized as XML, so ChannelInfo must be XML-serializable. Changes to the returned list
        /// alter the held object but are written only on Save.
        /// </summary>
        [UserScopedSetting][SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public List<ChannelInfo> ChannelDefinitions
        {
            get => (List<ChannelInfo>)this[nameof(ChannelDefinitions)];
            set => this[nameof(ChannelDefinitions)] = value;
        }

        /// <summary>
        /// A plain flag that is true whenever user.config holds no value for it.
        /// </summary>
        [UserScopedSetting][DefaultSettingValue("True")]
        public bool UpdateSettings
        {
            get => (bool)this[nameof(UpdateSettings)];
            set => this[nameof(UpdateSettings)] = value;
        }
    }
}
