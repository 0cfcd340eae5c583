using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Syncfusion.XlsIO;
using Syncfusion.XlsIO.Implementation;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.Export.Exceptions;
using MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators;
using MitaTix.Shared.Entities.Channel;

namespace MitaTix.Shared.Export.ExportEngines
{
    /// <inheritdoc />
    /// <summary>
    /// Defines methods for internal use by <see cref="ExportService"/> and provides basic export functionality.
    /// </summary>
    internal abstract partial class ExportHelperBase : IExportEngine
    {

        /// <summary>
        /// Obsolete with error set to true, so calls do not compile. Reaching the body by other
        /// means only throws.
        /// </summary>
        [Obsolete("Use new Method, Signature with IExportRequest", true)]
        public void CreateAndStore(
            MeasurementFileFormat measurement, 
            ExportParameters parameters, 
            string fullyQualifiedFilePath)
        {
            throw new NotImplementedException("Removed obsolete method");
        }

        public void CreateAndStore(IExportRequest request, IExportPreferences preferences)
        {
            // Validation runs before the thread culture is changed, so rejected input leaves the
            // thread untouched.
            ValidateParameters(request, preferences);
            using var culture = new ThreadCultureRestorer();
            if (preferences.NumbersFormatCulture != null)
            {
                // Culture-dependent formatting inside BuildFile follows the preference. The
                // calling thread gets its own culture back when the export returns or throws.
                Thread.CurrentThread.CurrentCulture = preferences.NumbersFormatCulture;
                Thread.CurrentThread.CurrentUICulture = preferences.NumbersFormatCulture;
            }

            // The workbook is built before the file is opened, so a build failure creates no file.
            // Exceptions from building are not wrapped in ExportFailedException.
            var file = BuildFile(request, preferences);

            //saving file in the stream or drive for desktop platform
            var filepath = Path.Combine(request.ExportFileInfo.FilePath, request.ExportFileInfo.FileName + _extension);
            // The extension comes from the engine's _extension, not from FileType. FileMode.Create
            // truncates an existing file, although ExportService has already chosen an unused
            // name.
            try
            {
                using (var stream=new FileStream(filepath, FileMode.Create, FileAccess.Write))
                {
                    file.SaveAs(stream);
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                // The specific catches must stay above the general one, or they would never be
                // reached. Every failure surfaces as ExportFailedException with the cause as the
                // inner exception.
                throw new ExportFailedException($"Export directory not found in {filepath}:  ", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new ExportFailedException($"Permission denied for export directory in {filepath}:",ex);
            }
            catch (Exception ex)
            {
                throw new ExportFailedException("Export Failed", ex);
            }
        }

        /// <summary>
        /// Method to get a formatted model value in case of a channel calculation type overflow and create the UnitInfo.
        /// </summary>
        /// <param name="calculation">Channel calculation</param>
        /// <param name="parameter">calculation parameter</param>
        /// <param name="preferences"></param>
        /// <returns>Returns a string containing the calculation parameter with number formatting and the asked unit</returns>
        internal string GetCalculationParameterWithUnit(MeasurementFileFormatChannelCalculation calculation, CalculationParameter parameter, IExportPreferences preferences)
        {
            var customUnits = preferences.CustomUnits;
            var decimals = preferences.DecimalPlaces;
            var numbersCulture = preferences.NumbersFormatCulture;
            // Only the three overflow calculation types get unit conversion and rounding. Any
            // other type, or a parameter not handled below, falls through to the stored raw
            // string.
            switch (calculation.CalculationTypeId)
            {
                case (int)CalculationType.OverflowPoleni:
                    var modelPoleni = new OverflowPoleniChannelCalculationModel(calculation);
                    switch (parameter)
                    {
                        case CalculationParameter.Gravity:
                            return FormatNumber(modelPoleni.Gravity, FilterUnits(customUnits, UnitType.Gravity), numbersCulture, FilterDecimals(decimals, UnitType.Gravity));
                        case CalculationParameter.Density:
                            return FormatNumber(modelPoleni.Density, FilterUnits(customUnits, UnitType.MediumDensity), numbersCulture, FilterDecimals(decimals, UnitType.MediumDensity));
                        case CalculationParameter.Offset:
                            return FormatNumber(modelPoleni.Offset, FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                        case CalculationParameter.Height:
                            // Height is rendered as "<wall height> | <compensated height>". The
                            // first part uses WaterLevel units and decimals, the second Length.
                            var height = FormatNumber(modelPoleni.WallHeight, FilterUnits(customUnits, UnitType.WaterLevel), numbersCulture, FilterDecimals(decimals, UnitType.WaterLevel));
                            var compensatedHeight = HeightOfWaterCalculator.CalculateSingleCompensated(modelPoleni.WallHeight, 0, modelPoleni.Density, modelPoleni.Gravity);
                            var compensatedFormattedString =
                                FormatNumber(compensatedHeight ?? 0, FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                            return $"{height} | {compensatedFormattedString}";
                        case CalculationParameter.FormWidth:
                            return FormatNumber(modelPoleni.FormWidth, FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                        default:
                            break;
                    }
                    break;
                case (int)CalculationType.OverflowThomson:
                    var modelThomson = new OverflowThomsonChannelCalculationModel(calculation);
                    switch (parameter)
                    {
                        case CalculationParameter.Gravity:
                            return FormatNumber(modelThomson.Gravity, FilterUnits(customUnits, UnitType.Gravity), numbersCulture, FilterDecimals(decimals, UnitType.Gravity));
                        case CalculationParameter.Density:
                            return FormatNumber(modelThomson.Density, FilterUnits(customUnits, UnitType.MediumDensity), numbersCulture, FilterDecimals(decimals, UnitType.MediumDensity));
                        case CalculationParameter.Offset:
                            return FormatNumber(modelThomson.Offset, FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                        case CalculationParameter.Height:
                            var height = FormatNumber(modelThomson.WallHeight, FilterUnits(customUnits, UnitType.WaterLevel), numbersCulture, FilterDecimals(decimals, UnitType.WaterLevel));
                            var compensatedHeight = HeightOfWaterCalculator.CalculateSingleCompensated(modelThomson.WallHeight, 0, modelThomson.Density, modelThomson.Gravity);
                            var compensatedFormattedString = FormatNumber(compensatedHeight ?? 0, FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                            return $"{height} | {compensatedFormattedString}";
                        case CalculationParameter.FormAngle:
                            return FormatNumber(modelThomson.FormAngle, FilterUnits(customUnits, UnitType.Angle), numbersCulture, FilterDecimals(decimals, UnitType.Angle));
                        default:
                            break;
                    }
                    break;
                case (int) CalculationType.OverflowVenturi:
                    var modelVenturi = new OverflowVenturiChannelCalculationModel(calculation);
                    switch (parameter)
                    {
                        case CalculationParameter.Gravity:
                            return FormatNumber(modelVenturi.Gravity, FilterUnits(customUnits, UnitType.Gravity), numbersCulture, FilterDecimals(decimals, UnitType.Gravity));
                        case CalculationParameter.Density:
                            return FormatNumber(modelVenturi.Density, FilterUnits(customUnits, UnitType.MediumDensity), numbersCulture, FilterDecimals(decimals, UnitType.MediumDensity));
                        case CalculationParameter.Offset:
                            return FormatNumber(modelVenturi.Offset, FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                        case CalculationParameter.FormWidth:
                            // This switch has no default. Unhandled parameters such as Height or
                            // FormAngle fall back to the raw stored value.
                            return FormatNumber(modelVenturi.FormWidth, FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                    }
                    break;
                default:
                    break;
            }

            // This returns the stored string, or an empty string when the calculation has no such
            // parameter.
            return GetCalculationParameter(calculation, parameter);
        }

        /// <summary>
        /// Builds the file/document needed for export.
        /// </summary>
        /// <param name="request">Object containing exportable data.</param>
        /// <param name="preferences">General export preferences.</param>
        /// <returns>Return file.</returns>
        internal abstract IWorkbook BuildFile(IExportRequest request, IExportPreferences preferences);
        /// <summary>
        /// Validates parameters.
        /// </summary>
        /// <param name="request">Object containing exportable data.</param>
        /// <param name="preferences">General export preferences.</param>
        internal abstract void ValidateParameters(IExportRequest request, IExportPreferences preferences);

        /// <summary>
        /// Filters a list of user defined units for the one matching the type given. If not found in the list, the default UnitInfo for the type is returned.
        /// </summary>
        /// <param name="customUnits"></param>
        /// <param name="unitType"></param>
        /// <returns>Returns the unit info of the matching type or base unit.</returns>
        internal UnitInfo FilterUnits(IEnumerable<UnitInfo> customUnits, UnitType unitType)
        {
            // The first custom unit of the type wins, and null entries are skipped. Without a
            // match, the first unit UnitInfo lists for the type is used. If that is null too,
            // FormatNumber prints the number without a unit.
            return customUnits.FirstOrDefault(x => x?.UnitType == unitType) ?? UnitInfo.GetUnits(unitType).FirstOrDefault();
        }

        /// <summary>
        /// Checks if dictionary contains the number of decimal placess for a specific unit type. If not it returns the default number 5.
        /// </summary>
        /// <param name="decimalsDict"></param>
        /// <param name="unitType"></param>
        /// <returns>Number of decimal places</returns>
        internal static int FilterDecimals(Dictionary<UnitType, int> decimalsDict, UnitType unitType)
        {
            // A null dictionary throws here. A missing unit type yields 5 decimal places.
            if (decimalsDict.TryGetValue(unitType, out var decimals))
            {
                return decimals;
            }

            return 5;
        }

        /// <summary>
        /// Formats a number with UnitInfo in the given culture and returns the combination Number/UnitInfo.
        /// </summary>
        /// <param name="number">number to format</param>
        /// <param name="unitInfo">Unit to be displayed</param>
        /// <param name="numbersCulture"></param>
        /// <param name="decimals"></param>
        /// <returns>Returns a string containing the formatted number and the unit short name</returns>
        internal string FormatNumber(double number, UnitInfo unitInfo, CultureInfo numbersCulture, int decimals)
        {
            if (unitInfo == null)
            {
                // Without a unit there is no conversion, no decimal limit and no unit suffix, only
                // the culture's default formatting.
                return number.ToString(numbersCulture);
            }

            // The value is converted from the base unit before rounding. With 3 decimals the
            // format is "0.###", so 1.23456 becomes "1.235" and 2.5 stays "2.5" because trailing
            // zeros are dropped.
            return $"{unitInfo.FromBase(number).ToString(GetDecimalsFormat(decimals), numbersCulture)} {unitInfo.ShortName}";
        }

        /// <summary>
        /// Method to get format string depending on number of decimal places for variables.
        /// If number of decimal places is &lt;= 0 # will be used to format the value.
        /// </summary>
        /// <param name="decimals">decimal places</param>
        /// <returns></returns>
        internal string GetDecimalsFormat(int decimals)
        {
            // Decimals of 0 or less still give "0.#", one optional place, so 2.46 is written as
            // "2.5".
            return $"0.{string.Concat(Enumerable.Repeat("#", decimals > 0 ? decimals : 1))}";
        }

        /// <summary>
        /// Formats a number with UnitInfo in the given culture and returns the combination Number/UnitInfo.
        /// </summary>
        /// <param name="number">number to format</param>
        /// <param name="unitInfo">Unit to be displayed</param>
        /// <param name="numbersCulture"></param>
        /// <returns>Returns a string containing the formatted number and the unit short name</returns>
        internal string FormatNumber(int number, UnitInfo unitInfo, CultureInfo numbersCulture)
        {
            if (unitInfo == null)
            {
                return number.ToString(numbersCulture);
            }

            // This int overload applies no decimal format, only the culture and the unit
            // conversion.
            return $"{unitInfo.FromBase(number).ToString(numbersCulture)} {unitInfo.ShortName}";
        }

        /// <summary>
        /// Gets a calculation parameter (e.g. the formWidth set in the calculation).
        /// </summary>
        /// <param name="calculation">calculation to get the value from.</param>
        /// <param name="parameter">parameter to get the value for.</param>
        /// <returns>Returns the string in the CalculationParametes dictionary of the provided calculation</returns>
        internal string GetCalculationParameter(MeasurementFileFormatChannelCalculation calculation, CalculationParameter parameter)
        {
            // A null CalculationParameters dictionary throws here. A missing key yields an empty
            // string.
            return !calculation.CalculationParameters.ContainsKey(parameter)
                ? string.Empty
                : calculation.CalculationParameters[parameter];
        }
    }
}
