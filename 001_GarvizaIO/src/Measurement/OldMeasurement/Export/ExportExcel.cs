/*
 * Writes a measurement configuration and its readings as tab-separated text. The layout matches
 * the CSV export: header lines, a heading line with a time column and a value column per channel,
 * then one line per reading index, with channels sorted by ConnectionComparerSN. Values of
 * channels whose unit is "bar" are converted with UnitCalculator.Instance.barToValue, and their
 * heading shows its SelectedUnit. Absolute times use a caller-supplied separator before the
 * milliseconds. A line equal to the one before is replaced by a "same" marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garviza.IO.Util;

namespace Garviza.IO.Measurement.OldMeasurement.Export
{
    public class ExportExcel
    {
        /// <summary>
        /// millisecond_separator is placed between DateTime.ToString() and the three millisecond
        /// digits in absolute-time mode only. Relative times always use '.'.
        /// </summary>
        public static void Export(string fileName, string millisecond_separator, MeasureConfig mc)
        {
            // The UnitCalculator singleton is read once here. Both the heading's SelectedUnit and
            // barToValue are taken from this same instance for the whole export.
            var excelHelper = Garviza.IO.Util.UnitCalculator.Instance;
            // OpenWrite does not truncate an existing file, so it is deleted first to leave no
            // stale trailing bytes.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            FileStream fs = File.OpenWrite(fileName);
            StreamWriter sw = new StreamWriter(fs);

            var cSum = mc.Connections.Count;
            int maxCount = 0;
            sw.WriteLine("Name" + '\t' + mc.Name + '\t');
            sw.WriteLine("Description" + '\t' + mc.Description + '\t');
            sw.WriteLine("Measure-Intervall" + '\t' + mc.MeasureInterval.ToString() + '\t');
            // An empty cell line with two tabs, matching the ";;" line of the CSV export.
            sw.WriteLine("" + '\t' + '\t');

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
            foreach (IConnection c in tList)
            {
                // Channels in bar get UnitCalculator's selected unit in the header, as their values
                // below are converted to it; all others use their own unit.
                if (c.Unit == "bar")
                {
                    line += "Time SerialNumber:" + c.MeasureDevice.Name + ":" + c.Name +
                            '\t' + "SerialNumber:" + c.MeasureDevice.Name + ":" + c.Name + " " +
                            excelHelper.SelectedUnit.Name + '\t';
                }
                else
                {
                    line += "Time SerialNumber:" + c.MeasureDevice.Name + ":" + c.Name + '\t' + "SerialNumber:" + c.MeasureDevice.Name + ":" + c.Name + " " + c.Unit + '\t';
                }
            }
            sw.WriteLine(line);

            //Write Values
            line = "";
            int maxCount2 = 0;
            // Per-channel reading counts let the row loop skip channels whose list is shorter than
            // the current row index.
            Dictionary<IConnection, int> countDict = new Dictionary<IConnection, int>();
            foreach (IConnection c in tList)
            {
                countDict.Add(c, mc.Data[c].Count);
                maxCount2 = Math.Max(maxCount2, mc.Data[c].Count);
            }

            string lastLine = "";
            // Rows run to the longest channel's count. Channels with fewer readings get empty
            // cells from their last reading onward.
            for (int j = 0; j < maxCount2; j++)
            {
                line = "";
                for (int i = 0; i < tList.Count; i++)
                {
                    var con = tList[i];
                    if (countDict[con] > j)
                    {
                        MeasureData d = mc.Data[con][j];
                        if (mc.UseRelativeTime)
                        {
                            // Total hours are Days*24 + Hours, so 2 days 5 h 0 min 1.250 s gives
                            // "53:00:01.250".
                            TimeSpan time = d.Time - mc.StartMeasureTime;
                            int days = Convert.ToInt32(time.Days * 24);
                            int hours = Convert.ToInt32(time.Hours);
                            days += hours;
                            line += days.ToString("#0") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00") + "." + time.Milliseconds.ToString("000") + '\t';
                        }
                        else
                        {
                            line += d.Time.ToString() + millisecond_separator + d.Time.Millisecond.ToString("000") + '\t';
                        }
                        if (double.IsNaN(d.Value))
                        {
                            line += "#NV" + '\t';
                        }
                        else if (tList[i].Unit == "bar")
                        {
                            // The check for "bar" matches the heading loop, so each converted
                            // value sits under a heading that names the selected unit. NaN is
                            // tested first, so "#NV" is never passed to the converter.
                            line += excelHelper.barToValue(d.Value).ToString() + '\t';
                        }
                        else
                        {
                            line += d.Value.ToString() + '\t';
                        }
                    }
                    else
                    {
                        // Two tabs keep the time and value columns of later channels aligned.
                        line += "\t\t";
                    }
                }
                // A line identical to the previous one is not written. "same" plus a tab is
                // written without a newline, so it prefixes the next written line.
                if (line != lastLine)
                {
                    sw.WriteLine(line);
                }
                else
                {
                    sw.Write("same" + '\t');
                }
                lastLine = line;
            }

            // Only the FileStream is closed, so the StreamWriter's buffer must be flushed into it
            // first.
            sw.Flush();
            fs.Flush();
            fs.Close();
        }
    }
}
