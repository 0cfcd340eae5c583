/*
 * Appends two measurement files from the same device into a new one. CheckAppendingRequirements
 * must pass first. Both bodies are then put into a new list and sorted by record time. The result
 * gets a deep copy of the first file's header, whose first and last measurement times and record
 * id are recomputed from the merged body.
 */
using System;
using System.Linq;
using Force.DeepCloner;
using MitaTix.Shared.Entities.FileFormat;
namespace MitaTix.Shared.Export.MergeRecords
{
	public class MeasurementFileFormatsMergerService
	{
		public MeasurementFileFormat AppendMeasurementFileFormats(MeasurementFileFormat file1, MeasurementFileFormat file2)
		{
			if (CheckAppendingRequirements(file1, file2) == false)
			{
				throw new ArgumentException("Measurements files do not meet the requirement to be appended");
			}

			var result = new MeasurementFileFormat();
 			var body = file1.Body.ToList();

			body.AddRange(file2.Body);

			body.Sort((x, y) => x.Time.CompareTo(y.Time));

			result.Body = body;
			result.Header = file1.Header.DeepClone();
			// An empty merged body leaves both bounds at DateTime.MinValue, and the record id is
			// generated from the header only after the new bounds are set.
			result.Header.FirstMeasurementUTC = result.Body.FirstOrDefault()?.Time ?? DateTime.MinValue;
			result.Header.LastMeasurementUTC = result.Body.LastOrDefault()?.Time ?? DateTime.MinValue;
			result.Header.RecordId = MeasurementFileFormatHelper.GenerateRecordId(result.Header);

			return result;
		}

		private static bool CheckAppendingRequirements(MeasurementFileFormat file1, MeasurementFileFormat file2)
		{
			var equalSN = file1.Header.UniqueSerialNumber == file2.Header.UniqueSerialNumber;
			// Channel definitions match regardless of order: each of file1's entries must be found
			// in file2, and both arrays must have the same length.
			var channelsMatch = file1.Header.MeasurementDefinitionsInBody.All(channel => file2.Header.MeasurementDefinitionsInBody.Contains(channel))
								&& file1.Header.MeasurementDefinitionsInBody.Length == file2.Header.MeasurementDefinitionsInBody.Length;

			return equalSN && channelsMatch;
		}
	}
}
