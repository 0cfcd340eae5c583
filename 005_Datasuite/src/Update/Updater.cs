using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Datasuite.Update
{
    /// <summary>
    /// This class is a wrapper for the updater executable.
    /// </summary>

    public class Updater : IUpdater
    {
        /// <summary>
        /// Static, yet reassigned by every constructor, so all instances share the last path set.
        /// </summary>
        private static string _updaterModulePath;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public Updater()
        {
            var currentApplicationAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // With no directory, this falls back to a bare "updater.exe", which the process
            // launcher resolves on its own.
            _updaterModulePath = Path.Combine(currentApplicationAssemblyPath ?? "", "updater.exe");
        }

        /// <summary>
        /// Checks if an update is available at the update server.
        /// </summary>
        /// <returns>True if an update is available, otherwise false.</returns>
        public bool IsUpdateAvailable()
        {
            try
            {
                Logger.Info("Started searching for Update");
                // The calling thread is blocked until the updater process exits.
                var process = Process.Start(_updaterModulePath, "/justcheck");
                process?.WaitForExit();

                var exitCode = -1;
                if (process != null)
                {
                    exitCode = process.ExitCode;
                    process.Close();
                }

                // Only exit code 0 counts as an update being available. No process (-1) or any
                // other code means none.
                var hasUpdateAvailable = exitCode == 0;
                Logger.Info(hasUpdateAvailable ? "found update" : "no update found");
              
                return hasUpdateAvailable;
            }
            catch (System.Exception e)
            {
                // Any failure, such as a missing updater.exe, is logged and reported as no update.
                Logger.Warn(e, "Search for update threw an exception");
                return false;
            }
        }

        /// <summary>
        /// Reinstalls the current version of the application and executes an update if there is any available.
        /// </summary>
        public void InstallUpdate()
        {
            Logger.Info("Update startet");
            // Starts the updater and does not wait. Close only releases the handle. Exceptions are
            // not caught here, unlike in IsUpdateAvailable.
            var process = Process.Start(_updaterModulePath, "/checknow -minuseractions");
            process?.Close();
        }
    }
}
