/*
 * Writes a measurement config and its samples to a file and reads such files back. A file holds a
 * UTF-8 XML header of the MeasureConfig, then four 0xFF bytes, then 18-byte records of channel
 * index (Int16), time (DateTime.ToBinary, Int64) and value (double). Auto-save opens the file,
 * then a thread-pool thread writes the header and, every SaveInterval, only the samples added
 * since the previous write. Those are tracked per connection in lastSave, which is also the lock
 * shared with updateConfig. Save writes everything once. OpenMeasureConfig parses header and
 * records, and falls back to recoverMeasureData when it fails before a header was deserialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using System.Globalization;
using System.Xml;

namespace Garviza.IO.Measurement.OldMeasurement
{
    public class CcsMeasurePersistent : IMeasurePersistent
    {
        private readonly MeasureConfig mc;
        /// <summary>
        /// Keeps the auto-save loop going; EndAutoSave clears it and the loop sees that within
        /// about 200 ms.
        /// </summary>
        private bool run;
        /// <summary>
        /// Holds the number of samples of each connection already written to the current file.
        /// Every access to the open file also locks this dictionary.
        /// </summary>
        private readonly Dictionary<IConnection, int> lastSave;
        private FileStream fs;
        private StreamWriter sw;
        private BinaryWriter bw;
        private string fileName;

        /// <summary>
        /// When the header deserializes, OpenMeasureConfig sets SavePath to the path it read, so a
        /// later save recreates that same file.
        /// </summary>
        public CcsMeasurePersistent(string fileName) : this(OpenMeasureConfig(fileName))
        {
        }

        public CcsMeasurePersistent(MeasureConfig mc)
        {
            this.mc = mc;
            lastSave = new Dictionary<IConnection, int>();
            // Every connection starts at 0, so the first write of a file takes all samples already
            // held.
            foreach (var c in mc.Connections)
            {
                lastSave.Add(c, 0);
            }
            fileName = mc.Settings.GetStr("SavePath", "");
        }

        /// <summary>
        /// Makes up to 10 attempts, 50 ms apart, to create the file, overwriting any existing one.
        /// If every attempt fails, the last failure leaves this method and the writers stay unset.
        /// </summary>
        private void openFile()
        {
            int counter = 0;
            var done = false;
            while (!done && (counter < 10))
            {
                try
                {
                    // FileMode.Create truncates an existing file. The text and binary writers
                    // below share this one stream, so text must be flushed before binary data
                    // follows.
                    fs = new FileStream(fileName, FileMode.Create);
                    sw = new StreamWriter(fs);
                    bw = new BinaryWriter(fs);
                    done = true;
                }
                catch (Exception)
                {
                    counter++;
                    if (counter == 10) throw;
                    Thread.Sleep(50);
                }
            } //while            
        }

        private void closeFile()
        {
            // With no open file nothing happens, so a second call is a no-op.
            if (fs != null)
            {
                // The counts go back to 0 so that whichever file is opened next receives every
                // sample from the start.
                lastSave.Clear();
                foreach (var c in mc.Connections)
                {
                    lastSave.Add(c, 0);
                }
                fs.Flush();
                sw.Close();
                bw.Close();
                fs.Close();
                sw = null;
                bw = null;
                fs = null;
            }
        }

        public void StartAutoSave()
        {
            // With EnableSaving unset or false, auto-save does nothing.
            if (mc.Settings.GetBool("EnableSaving", false))
            {
                try
                {
                    openFile();
                }
                catch (Exception e)
                {
                    // The measurement goes on unsaved: a file that did not open gets no writer thread.
                    Util.LogEntries.Instance.log(Util.LogLevel.error, "CCSMeasurePersistent.StartAutoSave(): " + e.GetType() + "->" + e.Message);
                    return;
                }
                // run is set before the work item is queued, so the loop sees it on its first
                // check.
                run = true;
                ThreadPool.QueueUserWorkItem(a => saveDataThread());
            }
        }

        public void EndAutoSave()
        {
            run = false;
        }

        private void saveDataThread()
        {
            try
            {
                // nextRun advances from the start time by SaveInterval each round, so the schedule
                // does not drift with write time. The default of 5 s is 50,000,000 ticks, and a
                // write that takes longer than the interval makes the next round start at once.
                var nextRun = DateTime.Now;
                // updateConfig swaps the file on the caller's thread, so each write holds lastSave
                lock (lastSave) saveHeader();
                while (run)
                {
                    //calc next run
                    nextRun = nextRun.AddTicks(mc.Settings.GetLong("SaveInterval",
                        TimeSpan.FromSeconds(5).Ticks));
                    //do work
                    lock (lastSave) saveValues();
                    //wait to next
                    while ((DateTime.Now < nextRun) && run)
                        Thread.Sleep(200);
                } //while
                //save last values
                lock (lastSave) saveValues();
            }
            finally
            {
                lock (lastSave) closeFile();
            }
        }

        /// <summary>
        /// saves the measurement persistencly.
        /// </summary>
        public void Save()
        {
            // Writes the whole measurement once into a new file. Any error reaches the caller once
            // the file is closed.
            try
            {
                openFile();
                saveHeader();
                saveValues();
            }
            finally
            {
                closeFile();
            }
        }

        /// <summary>
        /// Appends, for every connection, the samples from its lastSave count up to the current
        /// count. For example, with lastSave 120 and Count 125, indices 120 to 124 are written and
        /// lastSave becomes 125.
        /// </summary>
        private void saveValues()
        {
            var cnt = 0;
            var max = 0;
            short connNo = 0;
            var lst = new List<MeasureData>();
            var log = Util.LogEntries.Instance;

            // no file (updateConfig failed to create the new one): the samples wait in mc.Data
            if (fs == null) return;
            foreach (var conn in mc.Connections)
            {
                // The record stores the connection's position in mc.Connections, which the readers
                // map back to a channel.
                connNo = (short)mc.Connections.IndexOf(conn);
                lst.Clear();
                // The sample list is locked only while the new range is copied. Writing to disk
                // happens after the lock is released.
                lock (mc.Data[conn])
                {
                    cnt = lastSave[conn];
                    max = mc.Data[conn].Count;
                    if (max > cnt)
                    {
                        for (var i = cnt; i < max; i++)
                        {
                            lst.Add(mc.Data[conn][i]);
                        }
                        lastSave[conn] = max;
                    }
                }
                //add to file
                for (var i = 0; i < lst.Count; i++)
                {
                    // Channel index (2 bytes), time (8) and value (8) make the 18-byte record that
                    // the readers step through.
                    bw.Write(connNo);
                    bw.Write(lst[i].Time.ToBinary());
                    bw.Write(lst[i].Value);
                    // The check is true at i = 0, 3600, 7200 and so on, so a 1 ms pause comes
                    // every 3600 records.
                    if (i % 3600 == 0)
                    {
                        Thread.Sleep(1);
                    }
                }
                sw.Flush();
            }
        }

        private void saveHeader()
        {
            // A file takes one header: none without a file, none again after updateConfig's.
            if (fs == null || fs.Position > 0) return;
            var hdr = createHeader();
            // The StreamWriter writes UTF-8 and is flushed before the BinaryWriter writes, so the
            // marker lands after the header text in the shared stream.
            sw.Write(hdr);
            sw.Flush();
            //write end of header
            bw.Write(UInt32.MaxValue);
            bw.Flush();
        }

        /// <summary>
        /// creates a xml string of a measurement configuration
        /// </summary>
        /// <returns>string for serialisation</returns>
        private string createHeader()
        {
            mc.prepareXmlSerialisation();
            var strWtr = new StringWriter(CultureInfo.InvariantCulture);
            var xmlSrzr = new XmlSerializer(typeof(MeasureConfig));
            // no declaration: a StringWriter would declare utf-16, but the header is written as UTF-8
            xmlSrzr.Serialize(XmlWriter.Create(strWtr, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }), mc);
            return strWtr.ToString();
        }

        /// <summary>
        /// Re-reads SavePath. An open file is closed and a new one with its header is created at
        /// that path, and the counts are reset so all samples are written again.
        /// </summary>
        public void updateConfig()
        {
            // Holding the lock keeps the saving thread from writing between the close and the
            // reopen.
            lock (lastSave)
            {
                fileName = mc.Settings.GetStr("SavePath", "");
                if (fs != null)
                {
                    closeFile();
                    openFile();
                    saveHeader();
                }
                // Counts reset so the new file receives all samples again, and the next auto-save
                // round writes them.
                lastSave.Clear();
                foreach (var c in mc.Connections)
                {
                    lastSave.Add(c, 0);
                }
            }
        }

        public static MeasureConfig OpenMeasureConfig(string path)
        {
            var ext = "";
            MeasureConfig mc = null;
            var recover = false;

            var log = Util.LogEntries.Instance;

            ext = Path.GetExtension(path);

            var fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            var brw = new BinaryReader(fs);
            // The StreamReader reads ahead in its own buffer, so the stream position after the
            // text scan is not the end of the header; the bytes are scanned again below.
            TextReader trd = new StreamReader(fs, System.Text.Encoding.UTF8);
            var xml = new System.Text.StringBuilder();
            var c = new char[1];

            var end = 0;

            try
            {
                //search end of header
                while (end < 4)
                {
                    // a file without the marker is broken: recovered below
                    if (trd.Read(c, 0, 1) == 0) throw new EndOfStreamException(path);
                    // Each 0xFF byte is invalid UTF-8 and decodes to U+FFFD, so four in a row end
                    // the header text.
                    if (c[0] == 0xFFFD)
                    {
                        end++;
                    }
                    else
                    {
                        xml.Append(c[0]);
                        // A run of fewer than four U+FFFD characters resets the count and is not
                        // added to the header text.
                        end = 0;
                    }
                } //while

                //read header
                if (ext.ToLower() == ".cc3")
                {
                    var reader = new StringReader(xml.ToString());
                    var serialiser = new XmlSerializer(typeof(MeasureConfig));
                    mc = (MeasureConfig)serialiser.Deserialize(reader);
                    mc.finishXmlDeserialisation();
                    mc.Settings.Set("SavePath", path);
                    // From here on, a failure no longer triggers recovery, and the partly read
                    // config is returned.
                    recover = true;
                }

                if (ext.ToLower() == ".mes" )
                {
                    var memstr = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml.ToString()));
                    var serialiser = new XmlSerializer(typeof(MeasureConfig));
                    // read as UTF-8 text: older headers declare utf-16 for their UTF-8 bytes
                    mc = (MeasureConfig)serialiser.Deserialize(new StreamReader(memstr));
                    mc.finishXmlDeserialisation();
                    mc.Settings.Set("SavePath", path);
                    recover = true;
                }

                //read the measure data
                brw.BaseStream.Position = 0;
                end = 0;
                while (end < 4)
                {
                    var c1 = brw.ReadByte();
                    if (c1 == 0xFF)
                    {
                        end++;
                    }
                    else
                    {
                        end = 0;
                    }
                } //while

                // pos is the end of the record about to be read, so a record is read only while 18
                // bytes remain. With the marker ending at 1000 and a length of 1046, records start
                // at 1000 and 1018, and the last 10 bytes are ignored.
                for (var pos = brw.BaseStream.Position + 18; (brw.BaseStream.Length >= pos); pos += 18 )
                {                    
                    var cn = brw.ReadInt16();
                    var dt = DateTime.FromBinary(brw.ReadInt64());
                    var val = brw.ReadDouble();
                    var md = new MeasureData(dt, val);
                    try
                    {
                        // A record whose index is outside mc.Connections throws here and is
                        // dropped without logging.
                        mc.Data[mc.Connections[cn]].Add(md);
                    }
                    catch (Exception )
                    {
                    } //try                    
                }

                fs.Close();

                //repair missing time
                if (mc.StartMeasureTime == DateTime.MinValue)
                {
                    var tick = DateTime.MaxValue;
                    foreach (var conn in mc.Connections)
                    {
                        if (mc.Data[conn].Count > 0)
                        {
                            if (tick > mc.Data[conn][0].Time)
                            {
                                tick = mc.Data[conn][0].Time;
                            }
                        }
                    }
                    // If no connection holds samples, the start time stays unset.
                    if (tick < DateTime.MaxValue)
                    {
                        mc.StartMeasureTime = tick;
                    }
                }

            }
            catch (Exception e)
            {
                log.log(Util.LogLevel.error, "CCSMeasurePersistent.OpenMeasureConfig(): " + e.GetType() + "->" + e.Message);
                fs.Close();

                if (!recover)
                {
                    //broken file -> recover
                    mc = recoverMeasureData(path);
                }
            }

            return mc;
        }

        public static MeasureConfig recoverMeasureConfig(string path)
        {
            return recoverMeasureData(path);
        }

        /// <summary>
        /// Rebuilds a config from the raw header XML when it cannot be deserialized as a
        /// MeasureConfig. Channels come only from the connection entries, and the result is marked
        /// with the "recovery" setting.
        /// </summary>
        private static MeasureConfig recoverMeasureData(string path)
        {
            var mc = new MeasureConfig();

            var log = Util.LogEntries.Instance;

            log.log(Util.LogLevel.normal, "CCSMeasurePersistent.recoverMeasureData(" + path + ")");
            var fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            var brw = new BinaryReader(fs);
                        
            var xml = new XmlDocument();
            xml.XmlResolver = null;
            Byte[] srtmsk = null;

            // The whole file is read into memory to search for the marker.
            var msk = new byte[fs.Length];
            fs.Read(msk, 0, (int)fs.Length);

            var end = 0;
            try
            {
                //search end of header
                for (; srtmsk == null && (msk.Length > end + 3); end++)
                {
                    if (msk[end] == 0xFF && msk[end + 1] == 0xFF && msk[end + 2] == 0xFF && msk[end + 3] == 0xFF)
                    {
                        srtmsk = new byte[end];
                        Array.Copy(msk, srtmsk, end);
                    } //if                    
                } //for               
                end += 3;

                //read header
                var srt = new MemoryStream(srtmsk);
                // read as UTF-8 text: older headers declare utf-16 for their UTF-8 bytes
                xml.Load(new StreamReader(srt));
                // Each entry's first child holds text split at ':' into a device ID and a channel
                // name; its second child holds the channel's index.
                var nl = xml.SelectNodes("/MeasureConfig/ConnectionsDict/DictionaryEntry");
                var nds = new Dictionary<int, Devices.Channels.Channel>();
                var devs = new Dictionary<string, Devices.Device>();
                                
                foreach (XmlNode n in nl)
                {
                    try
                    {
                        var ar = n.ChildNodes[0].InnerText.Split(':');
                        if (!devs.ContainsKey(ar[0]))
                        {
                            // One Device is created per distinct ID and shared by all of its
                            // channels.
                            devs.Add(ar[0], new Devices.Device());
                        }
                        devs[ar[0]].ID = ar[0];
                                                
                        Devices.Channels.Channel conn;
                        // Any channel name containing "T" gives a TChannel with unit °C; every
                        // other name gives a PChannel with unit bar.
                        if (ar[1].Contains("T"))
                        {
                            conn = new Devices.Channels.TChannel(devs[ar[0]]);
                            conn.Unit = "°C";
                        }
                        else
                        {
                            conn = new Devices.Channels.PChannel(devs[ar[0]]);
                            conn.Unit = "bar";
                        }
                        conn.Number = Devices.Channels.Channel.ChannelNameToNr(ar[1]);
                        devs[ar[0]].Channels[conn.Name] = conn;
                        // A non-numeric or duplicate index throws, and that entry is logged and
                        // skipped.
                        nds.Add(int.Parse(n.ChildNodes[1].InnerText), conn);
                    }
                    catch (Exception e)
                    {
                        log.log(Util.LogLevel.error, "CCSMeasurePersistent.recoverMeasureData(): " + e.GetType() + "->" + e.Message);
                    }
                    log.log(Util.LogLevel.normal, n.ChildNodes[0].Name + " " + n.ChildNodes[0].InnerText);
                    log.log(Util.LogLevel.normal, n.ChildNodes[1].Name + " " + n.ChildNodes[1].InnerText);
                } //foreach
                // Channels are added in ascending index order, leaving out gaps; records find their
                // channel by its stored index, so a gap shifts no record onto a later channel.
                for (var i = 0; i < (nl.Count + 10); i++)
                {
                    if (nds.ContainsKey(i))
                    {
                        mc.addChannel(nds[i]);
                    }
                } //for due number can be unstable             
                mc.Settings.Set("recovery", true);
                mc.finishXmlDeserialisation();
                
                // end is the first record byte; adding 18 turns it into the end of the first
                // record, stepped as in OpenMeasureConfig.
                brw.BaseStream.Position = end;
                end += 18;

                for (; brw.BaseStream.Length >= end; end += 18)
                {
                    try
                    {
                    var cn = brw.ReadInt16();
                    var dt = DateTime.FromBinary(brw.ReadInt64());
                    var val = brw.ReadDouble();
                    var md = new MeasureData(dt, val);
                        // The stored index is looked up in nds, so a record whose channel entry
                        // was skipped throws and is dropped.
                        mc.Data[nds[cn]].Add(md);
                    }
                    catch (Exception)
                    {
                    } //try
                }

                fs.Close();
            }
            catch (Exception e)
            {
                // On failure, whatever was built so far is returned, possibly a config with no
                // channels.
                log.log(Util.LogLevel.error, "CCSMeasurePersistent.recoverMeasureData(): " + e.GetType() + "->" + e.Message);
                fs.Close();
            }

            return mc;
        }

        /// <summary>
        /// NaN never equals itself, so NaN values match on time alone; any other value must match
        /// both time and value.
        /// </summary>
        private static bool alreadyExists(MeasureData m, List<MeasureData> lst)
        {
            foreach (var md in lst)
            {
                if (double.IsNaN(m.Value))
                {
                    if (double.IsNaN(md.Value) && (md.Time == m.Time))
                    {
                        return true;
                    }
                }
                else if ((md.Time == m.Time) && (md.Value == m.Value))
                {
                    return true;
                }
            } //foreach            
            return false;
        }
    }
}
