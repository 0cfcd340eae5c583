using MitaTix.Shared.Entities.Calculations;
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;
using MitaTix.Shared.Entities.Filetypes;
using MitaTix.Shared.Entities.Units;
using MitaTix.Shared.Export.ExportEngines;
using MitaTix.Shared.Export.ReportEngines;
using Syncfusion.XlsIO;
using MitaTix.Shared.Export.Exceptions;

namespace MitaTix.Shared.Export
{
    /// <summary>
    /// Export service for mobile project.
    /// </summary>
    public class MobileExportService : ExportService
    {

    }
}
