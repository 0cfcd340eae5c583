/*
 * Fills a Word report template for exactly one overflow calculation of type Poleni, Thomson or
 * Venturi. ValidateParameters rejects any other count, and ReplaceTags relies on this when it
 * swaps placeholder tags for device, record, calculation parameter and date values. The summary
 * table tag is replaced by a generated document. To build it, the calculation channel is computed,
 * cut into events of consecutive non-null, non-zero samples, and each event is integrated with the
 * trapezoid rule into a total volume and an average flow. Those values are then converted into the
 * units from the preferences.
 */
using MitaTix.Shared.Entities;
using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.Device;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Localization;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.WaterCalculation.ChannelCalculation;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocIORenderer;
using Syncfusion.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MitaTix.Shared.Export.ReportEngines.OverflowSummary
{
	internal class OverflowSummaryEngine : ReportEngineBase
	{
		/// <summary>
		/// Local formats for the record and current time tags and for the table's start and end
		/// cells. The UTC format writes T, .000 and Z as literal text, so milliseconds always
		/// appear as 000.
		/// </summary>
		private const string GeneralDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
		private const string GeneralDateFormat = "yyyy-MM-dd";
		private const string GeneralTimeFormat = "HH:mm:ss";
		private const string UtcDatetimeFormat = "yyyy-MM-ddTHH:mm:ss.000Z";

		internal override void ReplaceTags(IExportRequest request,
			IReportTemplateInfo templateInfo, IExportPreferences preferences,
			WordDocument document)
		{
			ReplacePlaceholderTag(document, ReportTags.DeviceName, request.Measurement.Header.DeviceName);
			ReplacePlaceholderTag(document, ReportTags.DeviceSerialNumber, request.Measurement.Header.SerialNumber);
			ReplacePlaceholderTag(document, ReportTags.DeviceUniqueSerialNumber, request.Measurement.Header.UniqueSerialNumber);
			ReplacePlaceholderTag(document, ReportTags.DeviceTypeNumber, request.Measurement.Header.DeviceType);
			ReplacePlaceholderTag(document, ReportTags.DeviceTypeText, DeviceInfo.GetInfo(request.Measurement.Header.DeviceType).Name);
			ReplacePlaceholderTag(document, ReportTags.RecordName, request.Measurement.Header.CustomAttributes?.RecordName ?? string.Empty);

			// Single throws unless exactly one overflow calculation is present, which is the same
			// rule ValidateParameters enforces with clearer messages.
			var calc = FilterForOverflowCalculations(request.ChannelCalculations).Single();
			ReplacePlaceholderTag(document, ReportTags.CalculationName, calc?.ChannelInfo?.Name);
			ReplacePlaceholderTag(document, ReportTags.CalculationDescription, calc?.ChannelInfo?.Description);
			ReplacePlaceholderTag(document, ReportTags.CalculationFormFactor, GetCalculationParameterWithUnit(calc, CalculationParameter.FormularFactor, preferences));
			ReplacePlaceholderTag(document, ReportTags.CalculationFormWidth, GetCalculationParameterWithUnit(calc, CalculationParameter.FormWidth, preferences));
			ReplacePlaceholderTag(document, ReportTags.CalculationFormAngle, GetCalculationParameterWithUnit(calc, CalculationParameter.FormAngle, preferences));
			ReplacePlaceholderTag(document, ReportTags.CalculationWallHeight, GetCalculationParameterWithUnit(calc, CalculationParameter.Height, preferences));
			ReplacePlaceholderTag(document, ReportTags.CalculationGravity, GetCalculationParameterWithUnit(calc, CalculationParameter.Gravity, preferences));
			ReplacePlaceholderTag(document, ReportTags.CalculationDensity, GetCalculationParameterWithUnit(calc, CalculationParameter.Density, preferences));
			ReplacePlaceholderTag(document, ReportTags.CalculationOffset, GetCalculationParameterWithUnit(calc, CalculationParameter.Offset, preferences));
			// Only the three overflow types get a display name; any other calculation type id
			// yields an empty tag.
			var overflowType = calc.CalculationTypeId switch
			{
				(int)CalculationType.OverflowPoleni => "Poleni",
				(int)CalculationType.OverflowThomson => "Thomson",
				(int)CalculationType.OverflowVenturi => "Venturi",
				_ => string.Empty,
			};
			ReplacePlaceholderTag(document, ReportTags.OverflowType, overflowType);

			// Record times convert the header's first measurement time through a helper built from
			// the header's IANA time zone name, and current times pass the UTC clock through the
			// same helper.
			var dateTimeHelper = new DateTimeHelper(request.Measurement.Header.IanaTimeZoneName);
			ReplacePlaceholderTag(document, ReportTags.RecordDate, dateTimeHelper.LocalizeDateTime(request.Measurement.Header.FirstMeasurementUTC).ToString(GeneralDateFormat) ?? string.Empty);
			ReplacePlaceholderTag(document, ReportTags.RecordTime, dateTimeHelper.LocalizeDateTime(request.Measurement.Header.FirstMeasurementUTC).ToString(GeneralTimeFormat) ?? string.Empty);
			ReplacePlaceholderTag(document, ReportTags.RecordDateTime, dateTimeHelper.LocalizeDateTime(request.Measurement.Header.FirstMeasurementUTC).ToString(GeneralDateTimeFormat) ?? string.Empty);
			ReplacePlaceholderTag(document, ReportTags.RecordComment, request.Measurement.Header.CustomAttributes?.RecordNotes ?? string.Empty);

			ReplacePlaceholderTag(document, ReportTags.CurrentDate, dateTimeHelper.LocalizeDateTime(DateTime.UtcNow).ToString(GeneralDateFormat) ?? string.Empty);
			ReplacePlaceholderTag(document, ReportTags.CurrentTime, dateTimeHelper.LocalizeDateTime(DateTime.UtcNow).ToString(GeneralTimeFormat) ?? string.Empty);
			ReplacePlaceholderTag(document, ReportTags.CurrentDateTime, dateTimeHelper.LocalizeDateTime(DateTime.UtcNow).ToString(GeneralDateTimeFormat) ?? string.Empty);
			ReplacePlaceholderTag(document, ReportTags.CurrentDateTimeUTC, DateTime.UtcNow.ToString(UtcDatetimeFormat) ?? string.Empty);

			// The summary table tag is replaced by a whole generated document instead of text.
			ReplacePlaceholderTag(document, ReportTags.OverflowSummaryTable, BuildOverflowSummaryTable(request.Measurement, calc, preferences));
		}

		/// <summary>
		/// Rejects the request when the channel calculations hold more than one overflow
		/// calculation or none; other calculation types are not counted.
		/// </summary>
		internal override void ValidateParameters(IExportRequest request,
			IReportTemplateInfo templateInfo, IExportPreferences preferences)
		{
			var overflowCalcs = FilterForOverflowCalculations(request.ChannelCalculations);
			if (overflowCalcs.Count > 1)
			{
				throw new ArgumentException("To many calculations. Only one overflow calculation can be exported with this report.");
			}
			if (overflowCalcs.Count < 1)
			{
				throw new ArgumentException("Missing calculation. This report cannot be created without an overflow calculation.");
			}
		}

		private List<MeasurementFileFormatChannelCalculation> FilterForOverflowCalculations(IEnumerable<MeasurementFileFormatChannelCalculation> calculations)
		{
			return calculations.Where(calc => calc.CalculationTypeId == (int)CalculationType.OverflowPoleni
				|| calc.CalculationTypeId == (int)CalculationType.OverflowThomson
				|| calc.CalculationTypeId == (int)CalculationType.OverflowVenturi).ToList();
		}

		/// <summary>
		/// Builds a standalone document with a six-column table: one header row plus one row per
		/// overflow event, followed by a bold total line. Event values stay in base units until
		/// FromBase converts them into the flow and volume units picked from the preferences. They
		/// are formatted with the preferred decimal places and number culture.
		/// </summary>
		private WordDocument BuildOverflowSummaryTable(MeasurementFileFormat measurement,
			MeasurementFileFormatChannelCalculation calculation, IExportPreferences preferences)
		{
			var calculatedEvents = CalculateOverflowRanges(measurement, calculation, preferences.CustomUnits.ToArray());

			var volumeUnit = FilterUnits(preferences.CustomUnits, UnitType.Volume);
			var volumeFormat = GetDecimalsFormat(FilterDecimals(preferences.DecimalPlaces, UnitType.Volume));
			var flowUnit = FilterUnits(preferences.CustomUnits, UnitType.Flow);
			var flowFormat = GetDecimalsFormat(FilterDecimals(preferences.DecimalPlaces, UnitType.Flow));

			var dateFormatHelper = new DateTimeHelper(measurement.Header.IanaTimeZoneName);
			var doc = new WordDocument();
			var section = doc.AddSection();
			var table = section.AddTable();
			table.ResetCells(calculatedEvents.Count + 1, 6);

			((WTextBody)table[0, 0]).AddParagraph().AppendText("# Nr.");
			((WTextBody)table[0, 1]).AddParagraph().AppendText("Start");
			((WTextBody)table[0, 2]).AddParagraph().AppendText("End");
			((WTextBody)table[0, 3]).AddParagraph().AppendText("Duration");
			((WTextBody)table[0, 4]).AddParagraph().AppendText($"average flow [{flowUnit.ShortName}]");
			((WTextBody)table[0, 5]).AddParagraph().AppendText($"Total flow [{volumeUnit.ShortName}]");

			// Duration shows whole hours as at least two digits, followed by minutes and seconds,
			// so 1 day 2 h 3 min 4 s prints as 26:03:04.
			for (int i = 0; i < calculatedEvents.Count; i++)
			{
				((WTextBody)table[i + 1, 0]).AddParagraph().AppendText((i + 1).ToString());
				((WTextBody)table[i + 1, 1]).AddParagraph().AppendText(dateFormatHelper.LocalizeDateTime(calculatedEvents[i].StartTime).ToString(GeneralDateTimeFormat));
				((WTextBody)table[i + 1, 2]).AddParagraph().AppendText(dateFormatHelper.LocalizeDateTime(calculatedEvents[i].EndTime).ToString(GeneralDateTimeFormat));
				((WTextBody)table[i + 1, 3]).AddParagraph().AppendText(((int)calculatedEvents[i].Duration.TotalHours).ToString("00") + calculatedEvents[i].Duration.ToString(@"\:mm\:ss"));
				((WTextBody)table[i + 1, 4]).AddParagraph().AppendText(flowUnit.FromBase(calculatedEvents[i].AverageOverflow).ToString(flowFormat, preferences.NumbersFormatCulture));
				((WTextBody)table[i + 1, 5]).AddParagraph().AppendText(volumeUnit.FromBase(calculatedEvents[i].TotalVolume).ToString(volumeFormat, preferences.NumbersFormatCulture));
			}

			// The total sums the events' base-unit volumes first and converts once, so it comes
			// from the unrounded sum rather than from the rounded cells.
			var totalOverflow = volumeUnit.FromBase(calculatedEvents.Sum(x => x.TotalVolume)).ToString(volumeFormat, preferences.NumbersFormatCulture);
			var paragraph = section.AddParagraph().AppendText("Total = " + totalOverflow + " " + volumeUnit.ShortName);
			paragraph.CharacterFormat.Bold = true;
			paragraph.CharacterFormat.UnderlineStyle = UnderlineStyle.DashHeavy;

			// Borders are cleared for the whole table, then dashed lines are set along the top,
			// under the header row and under the last row.
			table.AutoFit(AutoFitType.FitToContent);
			table.TableFormat.Borders.BorderType = BorderStyle.Cleared;
			table.TableFormat.Borders.Top.BorderType = BorderStyle.DashSmallGap;
			table.LastRow.RowFormat.Borders.Bottom.BorderType = BorderStyle.DashSmallGap;
			table.FirstRow.RowFormat.Borders.Bottom.BorderType = BorderStyle.DashSmallGap;
			return doc;
		}

		private List<CalculatedOverflowRange> CalculateOverflowRanges(MeasurementFileFormat measurement, MeasurementFileFormatChannelCalculation calculation, UnitInfo[] unitInfos)
		{
			// The channel engine yields one possibly null value per timestamp, which is then cut
			// into events and integrated.
			var channelOverflow = ChannelCalculationEngine.CalculateChannel(measurement, calculation, unitInfos);
			return BuildOverflowRanges(SplitIntoOverflowEvents(channelOverflow));
		}

		/// <summary>
		/// Cuts the time-ordered channel into runs of consecutive non-null, non-zero samples; nulls
		/// and zeros separate events and are dropped. Each pass skips up to the previous event's
		/// last timestamp, skips nulls and zeros, and takes the next run. Looping stops once an
		/// event reaches the last non-zero timestamp. Example: values 0, 5, 7, 0, null, 3 at t1 to
		/// t6 give {t2: 5, t3: 7} and then {t6: 3}. A channel with no non-zero value yields no
		/// events.
		/// </summary>
		private IEnumerable<Dictionary<DateTime, double>> SplitIntoOverflowEvents(Dictionary<DateTime, double?> overflowChannel)
		{
			var events = new List<Dictionary<DateTime, double>>();
			var currentEvent = new Dictionary<DateTime, double>();

			var orderedOverflowChannel = overflowChannel.OrderBy((x) => x.Key);

			if (!orderedOverflowChannel.Any(x => x.Value != null && x.Value != 0))
			{
				return events;
			}

			var endOfIntegration = orderedOverflowChannel.LastOrDefault(x => x.Value != null && x.Value != 0).Key;

			var latestDate = DateTime.MinValue;
			do
			{
				var record = orderedOverflowChannel.SkipWhile(x => x.Key.CompareTo(latestDate) <= 0).SkipWhile(x => x.Value == null || x.Value == 0).TakeWhile((pair, index) => pair.Value != null && pair.Value != 0);

				currentEvent = new Dictionary<DateTime, double>();
				foreach (var item in record)
				{
					if (item.Value != null)
					{
						currentEvent.Add(item.Key, item.Value.Value);
					}
				}

				if (currentEvent.Count >= 0)
				{
					events.Add(currentEvent);
					// DefaultIfEmpty keeps Max from throwing on an empty event, falling back to
					// DateTime.MinValue.
					latestDate = currentEvent.DefaultIfEmpty().Max(x => x.Key);
				}
			} while (endOfIntegration.CompareTo(currentEvent.LastOrDefault().Key) > 0);

			return events;
		}

		/// <summary>
		/// Integrates each event with the trapezoid rule over its timestamps in seconds to get the
		/// total volume, then divides by the event's span for the average flow. Start and end are
		/// the event's first and last entries as the dictionary enumerates them.
		/// </summary>
		private List<CalculatedOverflowRange> BuildOverflowRanges(IEnumerable<Dictionary<DateTime, double>> collections)
		{
			var result = new List<CalculatedOverflowRange>();
			foreach (var item in collections)
			{
				var range = new CalculatedOverflowRange
				{
					StartTime = item.FirstOrDefault().Key,
					EndTime = item.LastOrDefault().Key,
					AverageOverflow = 0,
					TotalVolume = 0
				};
				range.Duration = range.EndTime.Subtract(range.StartTime);

				var orderedKeys = item.Keys.OrderBy((x) => x).ToList();

				// Each neighbouring pair adds the mean of its two values times the gap in seconds.
				// For example, samples 2 and 4 ten seconds apart add 3 × 10 = 30, and with no
				// other samples the average is 30 / 10 = 3.
				for (int i = 0; i < item.Count - 1; i++)
				{
					var xPrev = orderedKeys[i];
					var xNext = orderedKeys[i + 1];
					var yPrev = item[xPrev];
					var yNext = item[xNext];

					var avgY = (yPrev + yNext) / 2; // simple linear interpolation
					var diffX = xNext.Subtract(xPrev).TotalSeconds;

					range.TotalVolume += avgY * diffX;
				}

				// The average is the integrated volume divided by the event's span in seconds; an
				// event of one sample has no span, its average is that sample.
				range.AverageOverflow = range.Duration.TotalSeconds > 0 ? range.TotalVolume / range.Duration.TotalSeconds : item.Values.Average();
				result.Add(range);
			}
			return result;
		}
	}

	/// <summary>
	/// One overflow event as listed in the summary table: its first and last timestamps, their
	/// difference, and its average flow and integrated volume, both still in base units.
	/// </summary>
	public class CalculatedOverflowRange
	{
		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public TimeSpan Duration { get; set; }
		public double AverageOverflow { get; set; }
		public double TotalVolume { get; set; }
	}
}
