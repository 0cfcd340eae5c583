/*
 * Compensates one pressure recording with another. Values of the second channel are interpolated
 * at the first recording's timestamps and subtracted from the first channel row by row.
 * PreviewCompensation only computes these values and the warnings. CompensateMeasurement also
 * writes compensation info into the first header, appends the interpolated column, the difference
 * column or both to every body row, and gives the record a new id. The first measurement object is
 * changed in place and returned.
 */
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Interpolation;

namespace MitaTix.Shared.WaterCalculation.Compensation
{
    public class PressureCompensationService : IPressureCompensationService
    {
        #region public methods

        public CompensationResult PreviewCompensation(MeasurementFileFormat measurement1, MeasurementFileFormat measurement2, ChannelType channel1, ChannelType channel2)
        {
            var channelIndex1 = Array.IndexOf(measurement1.Header.MeasurementDefinitionsInBody, (int)channel1);
            var channelIndex2 = Array.IndexOf(measurement2.Header.MeasurementDefinitionsInBody, (int)channel2);
            // Channel types are looked up by their integer value among the body's definition ids,
            // and the exception names the first missing one (channel1 when both are missing).
            if (channelIndex1 < 0 || channelIndex2 < 0)
            {
                throw new ArgumentException($"Channel {(channelIndex1 < 0 ? channel1 : channel2)} is not in the record.");
            }

            // Using one (time, value) pair per body row keeps the result aligned with
            // measurement1.Body, which InsertResultToMeasurement relies on.
            var result = this.CompensateMeasurement(
                measurement1.Body.Select(x => (x.Time, x.Values[channelIndex1])).ToList(),
                measurement2.Body.Select(x => (x.Time, x.Values[channelIndex2])).ToList());
            result.Warnings = this.GenerateWarnings(measurement1, measurement2, channelIndex1, channelIndex2);

            //water pressure below air pressure
            if (result.CompensationValues.Any(x => x.CompensatedBaro < 0))
            {
                // This warning is added once if any row's difference is negative.
                result.Warnings.Add(new PressureRangeWarning());
            }

            return result;
        }
        
        public MeasurementFileFormat CompensateMeasurement(MeasurementFileFormat measurement1, MeasurementFileFormat measurement2, ChannelType channel1, ChannelType channel2, bool importBaro, bool calculatePd)
        {
            // With nothing to add, the input is returned untouched, without compensation info or a
            // new record id.
            if (!importBaro && !calculatePd)
            {
                return measurement1;
            }

            //set compensation info
            var compensationInfo = new CompensationInfo
            {
                CompensationDateUTC = DateTime.UtcNow,
                SourceUniqueSerialNumber = measurement2.Header.UniqueSerialNumber,
                GeneratedMeasurementDefinitionIds = new int[importBaro && calculatePd ? 2 : 1]
            };

            // With both flags, the baro id goes in slot 0 and the compensated id in slot 1; with
            // one flag, that id fills the single slot, since Length - 1 is then 0.
            if (importBaro)
            {
                compensationInfo.GeneratedMeasurementDefinitionIds[0] = this.SelectMeasurementDefinitionIdForBaro(measurement1.Header.MeasurementDefinitionsInBody);
            }

            if (calculatePd)
            {
                compensationInfo.GeneratedMeasurementDefinitionIds[compensationInfo.GeneratedMeasurementDefinitionIds.Length - 1] = this.SelectMeasurementDefinitionIdForCompensated(measurement1.Header.MeasurementDefinitionsInBody);
            }

            // This replaces any earlier compensation sources instead of appending to them.
            measurement1.Header.CompensationSourcesInfo = new[] { compensationInfo };

            //calculate compensation
            var result = this.PreviewCompensation(measurement1, measurement2, channel1, channel2);

            // This must run after PreviewCompensation, which reads channel indices from the
            // definition list before it is extended.
            this.InsertResultToMeasurement(measurement1, result, importBaro, calculatePd);

            // A new id, so the compensated record is stored beside the original file.
            measurement1.Header.RecordId = $"{MeasurementFileFormatHelper.GenerateRecordId(measurement1.Header)}_{compensationInfo.CompensationDateUTC:yyyyMMdd'T'HHmmss}";

            return measurement1;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Reached only with at least one flag set; it appends one or two columns to the definition
        /// ids and to every row.
        /// </summary>
        private void InsertResultToMeasurement(MeasurementFileFormat measurement, CompensationResult compensation, bool importBaro, bool calculatePd)
        {
            //extend measurementdefinitions
            var measurementDefinitionsCount = measurement.Header.MeasurementDefinitionsInBody.Length;
            var newDefinitionIdsCount = importBaro && calculatePd ? 2 : 1;

            var measurementDefinitions = measurement.Header.MeasurementDefinitionsInBody;
            // Array.Resize allocates a new array, so the header and each row must be given the
            // resized array back, as the assignments below do.
            Array.Resize(ref measurementDefinitions, measurementDefinitionsCount + newDefinitionIdsCount);
            if (importBaro)
            {
                // The id is chosen against the already resized list, which still holds all
                // existing ids.
                measurementDefinitions[measurementDefinitionsCount] = this.SelectMeasurementDefinitionIdForBaro(measurementDefinitions);
            }

            if (calculatePd)
            {
                measurementDefinitions[measurementDefinitions.Length - 1] = this.SelectMeasurementDefinitionIdForCompensated(measurementDefinitions);
            }

            measurement.Header.MeasurementDefinitionsInBody = measurementDefinitions;

            //extend measurements
            for (var i = 0; i < measurement.Body.Count; i++)
            {
                var values = measurement.Body[i].Values;
                Array.Resize(ref values, measurementDefinitionsCount + newDefinitionIdsCount);
                if (importBaro)
                {
                    // CompensationValues[i] belongs to Body[i] because the preview built one point
                    // per row, in order.
                    values[measurementDefinitionsCount] = compensation.CompensationValues[i].Baro;
                }

                if (calculatePd)
                {
                    values[values.Length - 1] = compensation.CompensationValues[i].CompensatedBaro;
                }

                measurement.Body[i].Values = values;
            }
        }

        /// <summary>
        /// Returns the first of three barometric definition ids not already present; if all three
        /// exist, it falls back to the raw enum value of Input103Barometric, not its mapped
        /// definition id.
        /// </summary>
        private int SelectMeasurementDefinitionIdForBaro(int[] measurementDefinitionIds)
        {
            int id;

            id = ChannelInfo.GetMeasurementDefinitionId(ChannelType.Input102BaroRelativ);
            if (!measurementDefinitionIds.Contains(id))
            {
                return id;
            }
            
            id = ChannelInfo.GetMeasurementDefinitionId(ChannelType.Input103Barometric);
            if (!measurementDefinitionIds.Contains(id))
            {
                return id;
            }

            id = ChannelInfo.GetMeasurementDefinitionId(ChannelType.BarometricTempComp);
            if (!measurementDefinitionIds.Contains(id))
            {
                return id;
            }

            return (int)ChannelType.Input103Barometric;
        }

        /// <summary>
        /// Uses the same scheme for the difference column: compensated relative first, then
        /// relative, then the raw enum value of Input101Relative.
        /// </summary>
        private int SelectMeasurementDefinitionIdForCompensated(int[] measurementDefinitionIds)
        {
            int id;

            id = ChannelInfo.GetMeasurementDefinitionId(ChannelType.Input101CompensatedRelative);
            if (!measurementDefinitionIds.Contains(id))
            {
                return id;
            }

            id = ChannelInfo.GetMeasurementDefinitionId(ChannelType.Input101Relative);
            if (!measurementDefinitionIds.Contains(id))
            {
                return id;
            }

            return (int)ChannelType.Input101Relative;
        }

        /// <summary>
        /// The result parameter lets a caller add points to an existing result; null starts a new
        /// one.
        /// </summary>
        private CompensationResult CompensateMeasurement(IList<(DateTime time, double? value)> measurementsToCompensate, IList<(DateTime time, double? value)> measurement2, CompensationResult result = null)
        {
            if (result == null)
            {
                result = new CompensationResult();
            }

            var interpolationService = new InterpolationService();
            // interpolatedValues is indexed by the same position as measurementsToCompensate, so
            // it must hold one entry per requested time, in the same order.
            var interpolatedValues = interpolationService.InterpolateMeasurements(measurement2, measurementsToCompensate.Select(x => x.time)).ToList();

            for (var i = 0; i < measurementsToCompensate.Count; i++)
            {
                // Each point stores the time, the interpolated second value, and the first value
                // minus it; a null first value makes the difference null.
                result.CompensationValues.Add(new CompensationDataPoint(
                    measurementsToCompensate[i].time,
                    interpolatedValues[i].value,
                    measurementsToCompensate[i].value - interpolatedValues[i].value));
            }

            return result;
        }

        private List<CompensationWarning> GenerateWarnings(MeasurementFileFormat measurement1, MeasurementFileFormat measurement2, int channel1, int channel2)
        {
            var result = new List<CompensationWarning>();

            //measurement1 has no overlapping timeframe with measurement2
            if (measurement1.Header.FirstMeasurementUTC.CompareTo(measurement2.Header.LastMeasurementUTC) > 0 ||
                measurement2.Header.FirstMeasurementUTC.CompareTo(measurement1.Header.LastMeasurementUTC) > 0)
            {
                // The ranges count as separate when one recording starts strictly after the other
                // ends, so ranges that only touch count as overlapping.
                result.Add(new SeparateTimeFrameWarning());
            }

            //air pressure (+-10%)
            if (measurement2.Body.Any(x => x.Values[channel2] > 1.1 || x.Values[channel2] < 0.9))
            {
                // This warning is raised when any second-channel value is above 1.1 or below 0.9;
                // for example, 1.15 triggers it and 1.05 does not.
                result.Add(new UnrealisticAirPressureWarning());
            }

            return result;
        }

        #endregion
    }
}
