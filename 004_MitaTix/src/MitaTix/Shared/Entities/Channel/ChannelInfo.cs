/*
 * Provides the fixed catalogue of channels, each with its quantity, a default name taken from the
 * ChannelType member name, and a description. Callers get copies of the entries, so they can
 * change Name or ColorCode without touching the shared array. Lookups by measurement definition id
 * scan the catalogue and fall back to a bare channel for unknown ids. GetValidatedChannels lays
 * stored settings over fresh copies, and ChannelNameService builds its named lists from
 * GetChannels.
 */
using System.Collections.Generic;
using System.Linq;
using MitaTix.Shared.Entities.Units;

namespace MitaTix.Shared.Entities.Channel
{
    /// <summary>
    /// A channel with its quantity and display name. The static catalogue hands out copies, so
    /// callers may rename them; two channels are equal (also by ==) when their ChannelType is.
    /// </summary>
    public class ChannelInfo
    {
        /// <summary>
        /// Built once and never handed out directly. Its order (P1, P2, P1_P2, T, ...) is the order
        /// GetChannels and GetValidatedChannels return, not the numeric order of ChannelType. None
        /// and NotSupported have no entry.
        /// </summary>
        private static readonly ChannelInfo[] Catalogue =
        {
            Entry(ChannelType.P1, UnitType.Pressure, "Pressure 1"),
            Entry(ChannelType.P2, UnitType.Pressure, "Pressure 2"),
            Entry(ChannelType.P1_P2, UnitType.Pressure, "Pressure difference P1 - P2"),
            Entry(ChannelType.T, UnitType.Temperature, "Temperature"),
            Entry(ChannelType.TOB1, UnitType.Temperature, "Temperature of pressure sensor 1"),
            Entry(ChannelType.TOB2, UnitType.Temperature, "Temperature of pressure sensor 2"),
            Entry(ChannelType.ConTc, UnitType.Conductivity, "Conductivity, temperature compensated"),
            Entry(ChannelType.ConRaw, UnitType.Conductivity, "Conductivity, raw"),
            Entry(ChannelType.Voltage, UnitType.Voltage, "Voltage"),
            Entry(ChannelType.mH20_E, UnitType.Length, "Water level (device)"),
            Entry(ChannelType.mH20_F, UnitType.Length, "Depth to water (device)"),
            Entry(ChannelType.mH20_G, UnitType.Length, "Water level above sea (device)"),
            Entry(ChannelType.CompensatedChannel, UnitType.Pressure, "Barometric compensated pressure"),
            Entry(ChannelType.PtcDrift, UnitType.Pressure, "Drift compensated pressure"),
            Entry(ChannelType.DifferentialPressureG, UnitType.Pressure, "Differential pressure"),
            Entry(ChannelType.Input101Relative, UnitType.Pressure, "Relative pressure"),
            Entry(ChannelType.Input102BaroRelativ, UnitType.Pressure, "Barometric pressure (relative sensor)"),
            Entry(ChannelType.Input103Barometric, UnitType.Pressure, "Barometric pressure"),
            Entry(ChannelType.BarometricTempComp, UnitType.Pressure, "Barometric pressure, temperature compensated"),
            Entry(ChannelType.Input101CompensatedRelative, UnitType.Pressure, "Compensated relative pressure"),
            Entry(ChannelType.WaterLevel, UnitType.Length, "Water level"),
            Entry(ChannelType.WaterDepth, UnitType.Length, "Depth to water"),
            Entry(ChannelType.WaterLevelOverSea, UnitType.Length, "Water level above sea"),
            Entry(ChannelType.StoredVolume, UnitType.Volume, "Stored volume"),
            Entry(ChannelType.StoredMass, UnitType.Unknown, "Stored mass"),
            Entry(ChannelType.TankLevel, UnitType.Length, "Tank level"),
            Entry(ChannelType.FlowNoCalc, UnitType.Flow, "Flow"),
            Entry(ChannelType.FlowVNotch, UnitType.Flow, "Flow, V-notch weir"),
            Entry(ChannelType.FlowParshall, UnitType.Flow, "Flow, Parshall flume"),
            Entry(ChannelType.DischargeHedstrom, UnitType.Flow, "Discharge, Hedstrom"),
            Entry(ChannelType.DischargeParshallStandard, UnitType.Flow, "Discharge, standard Parshall flume"),
            Entry(ChannelType.DischargeParshall, UnitType.Flow, "Discharge, Parshall flume"),
            Entry(ChannelType.DischargeVNotch, UnitType.Flow, "Discharge, V-notch weir"),
            Entry(ChannelType.DischargeSutro, UnitType.Flow, "Discharge, Sutro weir"),
            Entry(ChannelType.DATE, UnitType.Unknown, "Date and time"),
            Entry(ChannelType.NoChannel, UnitType.Unknown, "No channel"),
        };

        public ChannelType ChannelType { get; set; }

        /// <summary>The id of the channel in records; equals the ChannelType number.</summary>
        public int MeasurementDefinitionId => (int)ChannelType;

        public UnitType UnitType { get; set; }

        /// <summary>
        /// Starts as the ChannelType member name, e.g. "mH20_F". Renaming a copy leaves the
        /// catalogue entry as it is.
        /// </summary>
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>Colour of the channel's series ("#RRGGBB"), null for the default.</summary>
        public string ColorCode { get; set; }

        /// <summary>
        /// Compares only ChannelType, so a renamed or recoloured copy still equals its catalogue
        /// entry. GetHashCode uses the same number, which keeps it consistent for dictionaries and
        /// sets.
        /// </summary>
        public override bool Equals(object obj) => obj is ChannelInfo other && other.ChannelType == ChannelType;

        public override int GetHashCode() => (int)ChannelType;

        /// <summary>
        /// Goes through the static object.Equals, so two nulls are equal and null never equals an
        /// instance. The x != null check in GetValidatedChannels relies on this.
        /// </summary>
        public static bool operator ==(ChannelInfo a, ChannelInfo b) => Equals(a, b);

        public static bool operator !=(ChannelInfo a, ChannelInfo b) => !Equals(a, b);

        /// <summary>
        /// A shallow copy; assigning Name or ColorCode on it does not reach the catalogue entry.
        /// </summary>
        private ChannelInfo Copy() => (ChannelInfo)MemberwiseClone();

        /// <summary>
        /// Leaves ColorCode null, so catalogue channels use the default colour until a stored
        /// setting gives one.
        /// </summary>
        private static ChannelInfo Entry(ChannelType type, UnitType unitType, string description) =>
            new ChannelInfo { ChannelType = type, UnitType = unitType, Name = type.ToString(), Description = description };

        /// <summary>Every channel of the catalogue (with the NoChannel entry), as new copies.</summary>
        public static IEnumerable<ChannelInfo> GetChannels() => Catalogue.Select(x => x.Copy()).ToList();

        /// <summary>The channel with this id; an id outside the catalogue gives a channel named by its number.</summary>
        public static ChannelInfo GetChannelInfo(int measurementDefinitionId) =>
            Catalogue.FirstOrDefault(x => x.MeasurementDefinitionId == measurementDefinitionId)?.Copy()
            ?? new ChannelInfo { ChannelType = (ChannelType)measurementDefinitionId, Name = measurementDefinitionId.ToString() };

        /// <summary>
        /// A plain cast that needs no catalogue entry; it matches MeasurementDefinitionId for every
        /// channel.
        /// </summary>
        public static int GetMeasurementDefinitionId(ChannelType channelType) => (int)channelType;

        /// <summary>
        /// For an id outside the catalogue this gives the number as text through the fallback
        /// channel of GetChannelInfo, e.g. 999 gives "999".
        /// </summary>
        public static string GetMeasurementDefinitionName(int measurementDefinitionId) => GetChannelInfo(measurementDefinitionId).Name;

        /// <summary>Name of the channel whose id is given as text (as calculation parameters store it).</summary>
        public static string GetMeasurementDefinitionName(string measurementDefinitionId) =>
            int.TryParse(measurementDefinitionId, out var id) ? GetMeasurementDefinitionName(id) : measurementDefinitionId;

        /// <summary>
        /// For an id outside the catalogue this is the fallback channel's UnitType, which is the
        /// type's default value because the fallback sets none.
        /// </summary>
        public static UnitType GetUnitType(int measurementDefinitionId) => GetChannelInfo(measurementDefinitionId).UnitType;

        /// <summary>
        /// The catalogue with the names and colours of stored channel definitions kept: channels
        /// the catalogue lacks are dropped, channels missing from the stored list are added.
        /// </summary>
        public static IEnumerable<ChannelInfo> GetValidatedChannels(ChannelInfo[] channels)
        {
            // Filled from GetChannels, so the result always has every catalogue entry in catalogue
            // order, with Description and UnitType from the catalogue.
            var result = new List<ChannelInfo>();
            foreach (var channel in GetChannels())
            {
                // A null stored array and null entries are skipped. When several stored entries
                // share one type, the first wins. Stored entries whose type the catalogue lacks
                // are never looked at.
                var stored = channels?.FirstOrDefault(x => x != null && x.ChannelType == channel.ChannelType);
                // A blank or whitespace stored name keeps the catalogue name, so an empty field
                // cannot erase a channel's name.
                if (!string.IsNullOrWhiteSpace(stored?.Name))
                    channel.Name = stored.Name;
                // A null stored colour keeps the copy's colour, which is null from the catalogue.
                channel.ColorCode = stored?.ColorCode ?? channel.ColorCode;
                result.Add(channel);
            }
            return result;
        }
    }
}
