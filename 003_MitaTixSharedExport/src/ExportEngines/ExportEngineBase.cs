/*
 * Base for export engines: subclasses implement the CreateAndStore that takes a request and
 * preferences. The overload that takes the measurement, channel lists, path, units and culture
 * separately is marked Obsolete with error set, so calls to it do not compile, and its body only
 * throws NotImplementedException.
 */
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Units;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MitaTix.Shared.Export.ExportEngines
{
	internal abstract class ExportEngineBase : IExportEngine
	{
		public abstract void CreateAndStore(IExportRequest request, IExportPreferences preferences);

		[Obsolete("Use new Method with IExportRequest", error: true)]
		public void CreateAndStore(MeasurementFileFormat measurement, List<ChannelInfo> channelsToExport, List<MeasurementFileFormatChannelCalculation> channelCalculationsToExport, string fullyQualifiedFilePath, List<UnitInfo> customUnits, CultureInfo cultureInfo)
		{
		   throw new NotImplementedException("Obsolete method removed");
		}
	}
}
