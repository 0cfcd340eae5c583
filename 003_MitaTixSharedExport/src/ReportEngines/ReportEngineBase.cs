using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIORenderer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using MitaTix.Shared.Entities.Calculations.CalculationModels;
using MitaTix.Shared.Export.Exceptions;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.WaterCalculation.ChannelCalculation.Calculators;
using System.Threading;

namespace MitaTix.Shared.Export.ReportEngines
{
    /// <summary>
    /// Shared report flow: validate, apply the number culture, fill the template's "[[tag]]"
    /// placeholders, save as DOCX or PDF, and always close the document.
    /// </summary>
    internal abstract class ReportEngineBase : IReportEngine
    {
        [Obsolete("Use new Method with IExportRequest", true)]
        public void CreateAndStore(
            MeasurementFileFormat measurement,
            ReportParameters parameters,
            string fullyQualifiedFilePath)
        {
            throw new NotImplementedException("Obsolete method removed");
        }
       
        public void CreateAndStore(IExportRequest request, IReportTemplateInfo templateInfo, IExportPreferences preferences)
        {
            ValidateParameters(request, templateInfo, preferences);
            using var culture = new ExportEngines.ThreadCultureRestorer();
            if (preferences.NumbersFormatCulture != null)
            {
                // The culture is set on the calling thread until the report returns or throws;
                // then the thread's own culture is back.
                Thread.CurrentThread.CurrentCulture = preferences.NumbersFormatCulture;
                Thread.CurrentThread.CurrentUICulture = preferences.NumbersFormatCulture;
            }
            // The document is built outside the try block. Template and tag-replacement failures
            // therefore propagate unwrapped, not as ExportFailedException.
            var document = BuildDocument(request, templateInfo, preferences);

            try
            {
                // Only Word and Pdf are written. Any other type throws
                // InvalidEnumArgumentException, which the general catch below wraps in
                // ExportFailedException.
                if (request.ExportFileInfo.FileType == Entities.Filetypes.Filetype.Docx)
                {
                    using (var stream = new FileStream(request.ExportFileInfo.FullFilePath, FileMode.Create, FileAccess.Write))
                    {
                        document.Save(stream, FormatType.Docx);
                    }
                }
                else if (request.ExportFileInfo.FileType == Entities.Filetypes.Filetype.Pdf)
                {
                    using (var renderer = new DocIORenderer())
                    {
                        // The PDF is rendered from the filled Word document in memory. The
                        // template file is not touched.
                        using (var pdf = renderer.ConvertToPDF(document))
                        using (var stream = new FileStream(request.ExportFileInfo.FullFilePath, FileMode.Create, FileAccess.Write))
                        {
                            pdf.Save(stream);
                        }
                    }
                }

                else
                {
                    throw new InvalidEnumArgumentException($"File type {request.ExportFileInfo.FileType} not available for export type {templateInfo.ReportType}");
                }
            }

            catch (DirectoryNotFoundException exc)
            {
                throw new ExportFailedException($"Export directory not found in {request.ExportFileInfo.FullFilePath}: ", exc);
            }
            catch (UnauthorizedAccessException exc)
            {
                throw new ExportFailedException($"Permission denied for export directory in {request.ExportFileInfo.FullFilePath}:", exc);
            }
            catch (Exception exc)
            {
                throw new ExportFailedException("Export Failed", exc);
            }
            finally
            {
                // The Word document is closed and disposed whether saving succeeded or failed, so
                // it cannot be reused after CreateAndStore.
                document.Close();
                document.Dispose();
            }
        }


        /// <summary>
        /// Same rules as in the export engines: only overflow calculation types are converted and
        /// rounded. Everything else returns the raw stored string or an empty string.
        /// </summary>
        internal string GetCalculationParameterWithUnit(MeasurementFileFormatChannelCalculation calculation, Entities.Calculations.CalculationParameter parameter, IExportPreferences preferences)
        {
            var customUnits = preferences.CustomUnits;
            var decimals = preferences.DecimalPlaces;
            var numbersCulture = preferences.NumbersFormatCulture;
            switch (calculation.CalculationTypeId)
            {
                case (int)Entities.Calculations.CalculationType.OverflowPoleni:
                    var modelPoleni = new OverflowPoleniChannelCalculationModel(calculation);
                    switch (parameter)
                    {
                        case Entities.Calculations.CalculationParameter.Gravity:
                            return FormatNumber(modelPoleni.Gravity, FilterUnits(customUnits, UnitType.Gravity), numbersCulture, FilterDecimals(decimals, UnitType.Gravity));
                        case Entities.Calculations.CalculationParameter.Density:
                            return FormatNumber(modelPoleni.Density, FilterUnits(customUnits, UnitType.MediumDensity), numbersCulture, FilterDecimals(decimals, UnitType.MediumDensity));
                        case Entities.Calculations.CalculationParameter.Offset:
                            return FormatNumber(modelPoleni.Offset, FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                        case Entities.Calculations.CalculationParameter.Height:
                            // Height is rendered as "<wall height> | <compensated height>", using
                            // WaterLevel settings for the first part and Length for the second.
                            var height = FormatNumber(modelPoleni.WallHeight, FilterUnits(customUnits, UnitType.WaterLevel), numbersCulture, FilterDecimals(decimals, UnitType.WaterLevel));
                            var compensatedHeight = HeightOfWaterCalculator.CalculateSingleCompensated(modelPoleni.WallHeight, 0, modelPoleni.Density, modelPoleni.Gravity);
                            var compensatedFormattedString =
                                FormatNumber(compensatedHeight.GetValueOrDefault(0), FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                            return $"{height} | {compensatedFormattedString}";
                        case Entities.Calculations.CalculationParameter.FormWidth:
                            return FormatNumber(modelPoleni.FormWidth, FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                        default:
                            break;
                    }
                    break;
                case (int)Entities.Calculations.CalculationType.OverflowThomson:
                    var modelThomson = new OverflowThomsonChannelCalculationModel(calculation);
                    switch (parameter)
                    {
                        case Entities.Calculations.CalculationParameter.Gravity:
                            return FormatNumber(modelThomson.Gravity, FilterUnits(customUnits, UnitType.Gravity), numbersCulture, FilterDecimals(decimals, UnitType.Gravity));
                        case Entities.Calculations.CalculationParameter.Density:
                            return FormatNumber(modelThomson.Density, FilterUnits(customUnits, UnitType.MediumDensity), numbersCulture, FilterDecimals(decimals, UnitType.MediumDensity));
                        case Entities.Calculations.CalculationParameter.Offset:
                            return FormatNumber(modelThomson.Offset, FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                        case Entities.Calculations.CalculationParameter.Height:
                            var height = FormatNumber(modelThomson.WallHeight, FilterUnits(customUnits, UnitType.WaterLevel), numbersCulture, FilterDecimals(decimals, UnitType.WaterLevel));
                            var compensatedHeight = HeightOfWaterCalculator.CalculateSingleCompensated(modelThomson.WallHeight, 0, modelThomson.Density, modelThomson.Gravity);
                            var compensatedFormattedString = FormatNumber(compensatedHeight.GetValueOrDefault(0), FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                            return $"{height} | {compensatedFormattedString}";
                        case Entities.Calculations.CalculationParameter.FormAngle:
                            return FormatNumber(modelThomson.FormAngle, FilterUnits(customUnits, UnitType.Angle), numbersCulture, FilterDecimals(decimals, UnitType.Angle));
                        default:
                            break;
                    }
                    break;

                case (int) Entities.Calculations.CalculationType.OverflowVenturi:
                    var modelVenturi = new OverflowVenturiChannelCalculationModel(calculation);
                    switch (parameter)
                    {
                        case Entities.Calculations.CalculationParameter.Gravity:
                            return FormatNumber(modelVenturi.Gravity, FilterUnits(customUnits, UnitType.Gravity), numbersCulture, FilterDecimals(decimals, UnitType.Gravity));
                        case Entities.Calculations.CalculationParameter.Density:
                            return FormatNumber(modelVenturi.Density, FilterUnits(customUnits, UnitType.MediumDensity), numbersCulture, FilterDecimals(decimals, UnitType.MediumDensity));
                        case Entities.Calculations.CalculationParameter.Offset:
                            return FormatNumber(modelVenturi.Offset, FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                        // There is no default case. Other parameters fall back to the raw stored
                        // value.
                        case Entities.Calculations.CalculationParameter.FormWidth:
                            return FormatNumber(modelVenturi.FormWidth, FilterUnits(customUnits, UnitType.Length), numbersCulture, FilterDecimals(decimals, UnitType.Length));
                    }
                    break;
                default:
                    break;
            }

            return GetCalculationParameter(calculation, parameter);
        }

        internal WordDocument BuildDocument(IExportRequest request, IReportTemplateInfo templateInfo, IExportPreferences preferences)
        {
            var document = new WordDocument();
            document.EnsureMinimal();

            // FileShare.ReadWrite lets the template be read while another process holds it open.
            // Report has already checked that it exists.
            using var templateStream = File.Open(templateInfo.TemplateFilePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
            templateStream.Position = 0;
            document.Open(templateStream, FormatType.Automatic);


            // Tags are replaced while the template stream is still open. The stream is released
            // after the document has been filled, or when opening or filling it throws.
            ReplaceTags(request, templateInfo, preferences, document);

            templateStream.Flush();
            templateStream.Dispose();
            return document;
        }

        /// <summary>
        /// Replaces tags in a DocIO document.
        /// </summary>
        internal abstract void ReplaceTags(
            IExportRequest request, 
            IReportTemplateInfo templateInfo, 
            IExportPreferences preferences,
            WordDocument document);

        /// <summary>
        /// Validates parameters.
        /// </summary>
        internal abstract void ValidateParameters(
            IExportRequest request,
            IReportTemplateInfo templateInfo,
            IExportPreferences preferences);

        /// <summary>
        /// Replace a tag in a WordDocument with a specific string.
        /// </summary>
        /// <param name="document">Document to edit.</param>
        /// <param name="placeholderName">Machine name of the tag to replace.</param>
        /// <param name="replacement">Text to replace the tag with.</param>
        internal static void ReplacePlaceholderTag(WordDocument document, string placeholderName,string replacement)
        {
            // Placeholders use the form "[[name]]" and are matched case-insensitively as whole
            // words. FindAll returns null when there is no match.
            var selections = document.FindAll("[[" + placeholderName + "]]", false, true);
            if (selections == null)
            {
                return;
            }
            foreach (var selection in selections)
            {
                if (selection != null)
                {
                    // GetAsOneRange merges the match into a single text range, so a tag split over
                    // several runs is replaced as a whole. A null replacement removes the tag.
                    selection.GetAsOneRange().Text = replacement ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Replace a tag in a WordDocument with the content of a sub-document.
        /// </summary>
        /// <param name="document">Document to edit.</param>
        /// <param name="placeholderName">Machine name of the tag to replace.</param>
        /// <param name="replacementDocument">Document to replace with.</param>
        internal static void ReplacePlaceholderTag(WordDocument document, string placeholderName, WordDocument replacementDocument)
        {
            // Matching is case-insensitive and whole-word, like the text overload, and the tag is
            // replaced by the sub-document's content.
            document.Replace("[[" + placeholderName + "]]", replacementDocument, false, true, true);
        }

        /// <summary>
        /// Filters a list of variables for a variable with the type of property number given, e.g. for the temperature unit. 
        /// If nothing is found in the list, the unit will fall back to the default one defined in UnitInfo. 
        /// </summary>
        /// <param name="customUnits">Complete list of set units.</param>
        /// <param name="unitType">Type of requested unit.</param>
        /// <returns>Returns the Unit with the given type or default for the type.</returns>
        internal UnitInfo FilterUnits(IEnumerable<UnitInfo> customUnits, UnitType unitType)
        {
            // The first non-null custom unit of the type wins. Otherwise the first unit UnitInfo
            // lists for it is used. A null result makes FormatNumber omit the unit.
            return customUnits.FirstOrDefault(x => x?.UnitType == unitType) ?? UnitInfo.GetUnits(unitType).FirstOrDefault();
        }

        /// <summary>
        /// Filters a list of variables for a variable with the type of number of decimals, e.g. for the temperature decimals. 
        /// If nothing is found in the list, the number of decimals will fall back to 5. 
        /// </summary>
        /// <param name="decimalsDict">Complete list of set number of decimals of variables.</param>
        /// <param name="unitType">Type of requested variable.</param>
        /// <returns></returns>
        internal int FilterDecimals(Dictionary<UnitType, int> decimalsDict, UnitType unitType)
        {
            // A null dictionary throws here. An unlisted unit type gets 5 decimal places.
            if (decimalsDict.TryGetValue(unitType, out var decimals))
            {
                return decimals;
            }

            return 5;
        }

        /// <summary>
        /// Formats a number with UnitInfo in the given culture, with the amount of decimals in decimals and returns the result as a string.
        /// </summary>
        /// <param name="number">number to format</param>
        /// <param name="unitInfo">Unit to be displayed</param>
        /// <param name="numbersCulture">Culture to use for the formatting.</param>
        /// <param name="decimals">Number of decimals to format.</param>
        /// <returns>Returns a string containing the formatted number and the unit short name</returns>
        internal string FormatNumber(double number, UnitInfo unitInfo, CultureInfo numbersCulture, int decimals)
        {
            if (unitInfo == null)
            {
                // Without a unit the raw value is written in the culture's default format,
                // unconverted and unrounded.
                return number.ToString(numbersCulture);
            }

            // Conversion happens before rounding. With 2 decimals the format is "0.##", so 3.14159
            // becomes "3.14" and 2.0 becomes "2".
            return $"{unitInfo.FromBase(number).ToString(GetDecimalsFormat(decimals), numbersCulture)} {unitInfo.ShortName}";
        }

        /// <summary>
        /// Method to get format string depending on number of decimal places.
        /// If number of decimal places is &lt;= 0 # will be used to format the value.
        /// </summary>
        /// <param name="decimals">Number of decimals.</param>
        /// <returns>The format string.</returns>
        internal string GetDecimalsFormat(int decimals)
        {
            // Decimals of 0 or less give "0.#", one optional place, not an integer format.
            return $"0.{string.Concat(Enumerable.Repeat("#", decimals > 0 ? decimals : 1))}";
        }

        /// <summary>
        /// Formats a number with UnitInfo in the given culture and returns the combination Number/UnitInfo.
        /// </summary>
        /// <param name="number">Number to format.</param>
        /// <param name="unitInfo">Unit to be displayed.</param>
        /// <param name="numbersCulture">Culture to use for the formatting.</param>
        /// <returns>Returns a string containing the formatted number and the unit short name</returns>
        internal string FormatNumber(int number, UnitInfo unitInfo, CultureInfo numbersCulture)
        {
            if (unitInfo == null)
            {
                return number.ToString(numbersCulture);
            }

            // No decimal format is applied in this int overload.
            return $"{unitInfo.FromBase(number).ToString(numbersCulture)} {unitInfo.ShortName}";
        }

        /// <summary>
        /// Gets a calculation parameter.
        /// </summary>
        /// <param name="calculation">calculation to get the value from.</param>
        /// <param name="parameter">parameter to get the value for.</param>
        /// <returns>The calculation parameter as string or empty string, if <paramref name="parameter"/> is not in <paramref name="calculation"/>.</returns>
        internal string GetCalculationParameter(MeasurementFileFormatChannelCalculation calculation, Entities.Calculations.CalculationParameter parameter)
        {
            // A missing key yields an empty string, so an unset parameter leaves its tag blank in
            // the report.
            return !calculation.CalculationParameters.ContainsKey(parameter)
                ? string.Empty
                : calculation.CalculationParameters[parameter];
        }
    }
}
