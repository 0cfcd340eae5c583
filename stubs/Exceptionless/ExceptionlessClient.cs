// Stand-in for the Exceptionless crash-report client (Exceptionless, Exceptionless.Wpf). The report
// server is outside this project: unhandled exceptions are written to the trace log instead.
using System;
using System.Diagnostics;

namespace Exceptionless
{
    public class ExceptionlessClient
    {
        public static ExceptionlessClient Default { get; } = new ExceptionlessClient();

        public void Register(bool showDialog = true)
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Trace.TraceError("Unhandled exception: " + e.ExceptionObject);
        }
    }
}
