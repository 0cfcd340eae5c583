using System;
using System.Globalization;
using System.Threading;

namespace MitaTix.Shared.Export.ExportEngines
{
    /// <summary>
    /// Notes the calling thread's culture and UI culture when created and puts them back when
    /// disposed, so a culture an engine sets for its file does not outlive the export or report.
    /// </summary>
    internal sealed class ThreadCultureRestorer : IDisposable
    {
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
        }
    }
}
