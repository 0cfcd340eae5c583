using System.Globalization;
using MitaTix.Shared.Entities.Units;
using System.Collections.Generic;

namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Export preferences for general format and formatting.
    /// Gets passed to export method and is only valid for current export.
    /// </summary>
    public class ExportPreferences : IExportPreferences
    {
        /// <summary>
        /// Constructor of <see cref="ExportPreferences"/>.
        /// </summary>
        public ExportPreferences()
        {
            // With no decimal places set, engines use 5 places for every unit type. The invariant
            // culture keeps the number format independent of the machine settings.
            NumbersFormatCulture = CultureInfo.InvariantCulture;
            DecimalPlaces = new Dictionary<UnitType, int>();
            CustomUnits = UnitInfo.BaseUnits();
        }

        /// <summary>
        /// Settings for custom units that map to a specific type of unit. Used for exporting channel data.
        /// </summary>
        public IEnumerable<UnitInfo> CustomUnits { get; set; }

        /// <summary>
        /// Culture for formatting exported numbers.
        /// </summary>
        public CultureInfo NumbersFormatCulture { get; set; }

        /// <summary>
        /// Settings for decimal places that map to a specific type of unit. Used for exporting channel data.
        /// </summary>
        public Dictionary<UnitType, int> DecimalPlaces { get; set; }
    }

    /// <summary>
    /// Export preferences for formatting CSV file.
    /// Gets passed to export method and is only valid for current export.
    /// </summary>
    public class CsvExportPreferences : ExportPreferences
    {
        /// <summary>
        /// Constructor of <see cref="CsvExportPreferences"/> with mandatory properties.
        /// </summary>
        /// <param name="csvSeparator"><see cref="CsvSeparator"/></param>
        public CsvExportPreferences(char csvSeparator)
        {
            // The base constructor has already run, so culture, decimal places and units keep
            // their defaults. Only the separator is set here.
            CsvSeparator = csvSeparator;
        }

        /// <summary>
        /// CSV separator for fields.
        /// </summary>
        public char CsvSeparator { get; set; }
    }
}
