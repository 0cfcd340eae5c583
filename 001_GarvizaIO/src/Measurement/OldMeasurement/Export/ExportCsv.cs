/*
 * Writes a measurement configuration and all its recorded readings to a semicolon-separated text
 * file. The file has three header lines for name, description and interval, then a ";;" line, an
 * empty line, one heading line and one line per reading index. Channels are taken from the keys of
 * mc.Data and sorted with ConnectionComparerSN, and each channel gets a time column and a value
 * column. Times are shown either relative to StartMeasureTime or as absolute timestamps. NaN
 * values are written as "#NV".
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Garviza.IO.Measurement.OldMeasurement.Export
{
    public class ExportCsv
    {
        /// <summary>
        /// Replaces any existing file. Row j holds each channel's j-th reading in device and
        /// channel order, not readings taken at the same moment.
        /// </summary>
        public static void Export(string fileName, MeasureConfig mc)
        {
            // File.OpenWrite does not truncate, so deleting first keeps a shorter new export from
            // ending in leftover bytes of an older, longer file.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            FileStream fs = File.OpenWrite(fileName);
            StreamWriter sw = new StreamWriter(fs);

            var cSum = mc.Connections.Count;
            int maxCount = 0;
            sw.WriteLine("Name" + ';' + mc.Name + ';');
            sw.WriteLine("Description" + ';' + mc.Description + ';');
            sw.WriteLine("Measure-Intervall" + ';' + mc.MeasureInterval.ToString() + ';');
            sw.WriteLine(";;");

            List<IConnection> tList = new List<IConnection>();

            foreach (List<MeasureData> e in mc.Data.Values)
            {
                maxCount = Math.Max(maxCount, e.Count);
            }

            tList.AddRange(mc.Data.Keys);
            tList.Sort(new ConnectionComparerSN<IConnection>());

            string line = "";
            sw.WriteLine(line);

            //Header
            line = "";

            //write the header line for channel names
            foreach (IConnection c in tList)
            {
                // Two heading cells per channel: "Time SerialNumber:<device>:<channel>" over the
                // time column and "SerialNumber:<device>:<channel> <unit>" over the value column.
                line += "Time SerialNumber:" + c.MeasureDevice.Name + ":" + c.Name + ';' + "SerialNumber:" + c.MeasureDevice.Name + ":" + c.Name + " " + c.Unit + ';';
            }
            sw.WriteLine(line);

            //Write Values
            int maxCount2 = 0;
            // Caches each channel's reading count so the row loop can tell whether a channel still
            // has a j-th reading without indexing past its list.
            Dictionary<IConnection, int> countDict = new Dictionary<IConnection, int>();
            foreach (IConnection c in tList)
            {
                countDict.Add(c, mc.Data[c].Count);
                maxCount2 = Math.Max(maxCount2, mc.Data[c].Count);
            }

            string lastLine = "";
            // iterates through every measuredata entry of every connection
            for (int j = 0; j < maxCount2; j++)
            {
                line = "";
                // iterates through the lines of every measuredata
                for (int i = 0; i < tList.Count; i++)
                {
                    var con = tList[i];
                    if (countDict[con] > j)
                    {
                        MeasureData d = mc.Data[con][j];
                        if (mc.UseRelativeTime)
                        {
                            // Hours are totalled across days, so 1 day 2 h 3 min 4.005 s after the
                            // start is written as "26:03:04.005".
                            TimeSpan time = d.Time - mc.StartMeasureTime;
                            int days = Convert.ToInt32(time.Days * 24);
                            int hours = Convert.ToInt32(time.Hours);
                            days += hours;
                            line += days.ToString("#0") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00") + "." + time.Milliseconds.ToString("000") + ';';
                        }
                        else
                        {
                            // The default DateTime.ToString() has no milliseconds and follows the
                            // current culture, so the milliseconds are appended after a '.'.
                            line += d.Time.ToString() + '.' + d.Time.Millisecond.ToString("000") + ';';
                        }
                        if (double.IsNaN(d.Value))
                        {
                            line += "#NV" + ';';
                        }
                        else
                        {
                            line += d.Value.ToString() + ';';
                        }
                    }
                    else
                    {
                        // Two empty cells keep later channels in their own columns.
                        line += ";;";
                    }
                }
                // A line equal to the one before is not written again. Instead "same;" is written
                // without a line end, so it sits in front of the next line that is written.
                if (line != lastLine)
                {
                    sw.WriteLine(line);
                }
                else
                {
                    sw.Write("same" + ';');
                }
                lastLine = line;
            }

            // The StreamWriter keeps its own buffer, and only the FileStream is closed, so the
            // writer must be flushed first or the last text is lost.
            sw.Flush();
            fs.Flush();
            fs.Close();
        }
    }
}
