/*
 * Saves and loads a map from port name to search flag as "port;flag" text lines in a Garviza.IO
 * folder under the application-data folder. Flags are written with bool's own text, so loading can
 * compare them against bool.TrueString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Garviza.IO.Persistency
{
    /// <summary>
    /// Keeps the per-port search flags between sessions, one "port;flag" line each, in the user's
    /// application-data folder.
    /// </summary>
    public static class StoreSettings
    {
        private static string PortSearchStatesFile => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Garviza.IO", "PortSearchStates.txt");

        /// <summary>null when nothing was stored.</summary>
        public static Dictionary<string, bool> LoadStoredPortSearchStates()
        {
            if (!File.Exists(PortSearchStatesFile))
            {
                return null;
            }
            // Lines that do not split into exactly two parts are skipped. Any flag other than
            // "True" reads as false, and a port listed twice makes ToDictionary throw.
            return File.ReadAllLines(PortSearchStatesFile)
                .Select(line => line.Split(';'))
                .Where(parts => parts.Length == 2)
                .ToDictionary(parts => parts[0], parts => parts[1] == bool.TrueString);
        }

        public static void StorePortSearchStates(Dictionary<string, bool> portSearchStates)
        {
            // Creates the folder on the first save; the file is overwritten on every save.
            Directory.CreateDirectory(Path.GetDirectoryName(PortSearchStatesFile));
            File.WriteAllLines(PortSearchStatesFile, portSearchStates.Select(p => p.Key + ";" + p.Value));
        }
    }
}
