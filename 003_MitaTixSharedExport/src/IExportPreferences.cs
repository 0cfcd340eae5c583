using System.Collections.Generic;
using System.Globalization;
using MitaTix.Shared.Entities.Units;

namespace MitaTix.Shared.Export
{
    /// <summary>
    /// General format and formatting of one export.
    /// </summary>
    public interface IExportPreferences
    {
        /// <summary>
        /// Units that values of their unit type are converted to.
        /// </summary>
        IEnumerable<UnitInfo> CustomUnits { get; set; }

        /// <summary>
        /// Culture for formatting exported numbers.
        /// </summary>
        CultureInfo NumbersFormatCulture { get; set; }

        /// <summary>
        /// Decimal places per unit type.
        /// </summary>
        Dictionary<UnitType, int> DecimalPlaces { get; set; }
    }
}
