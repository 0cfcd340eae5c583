/*
 * Holds one measurement's setup and data: the channels to sample, a list of readings per channel,
 * the interval and settings, and an XML-serialisable form of all this. StartMeasure and
 * StopMeasure register or unregister the config with DataCollector and DataPersistent from
 * thread-pool items, serialised by one static lock. MeasureThread runs a sampling loop: it reads
 * each channel on its own communication, stores readings through AddMeasure, raises MeasureDone
 * and sleeps until the next interval. prepareXmlSerialisation flattens devices and
 * "deviceID:channelName" keys for writing, and finishXmlDeserialisation rebuilds Connections from
 * them after reading. addMeasureConfig merges another config's readings, marking the joins with
 * NaN readings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using Garviza.IO.Devices;
using Garviza.IO.Devices.Channels;
using Garviza.IO.Util;
using Types = Garviza.IO.Devices.Types;

namespace Garviza.IO.Measurement.OldMeasurement
{
    // XmlSerializer must be told every concrete device, channel and protocol-field type that can
    // appear behind the object[] of MeasureDevicesSer. A device of a type not listed here cannot
    // be serialised.
    [XmlInclude(typeof(Types.S30))]
    [XmlInclude(typeof(Types.S30_X2))]
    [XmlInclude(typeof(Types.Leo1x))]
    [XmlInclude(typeof(Types.Leo12))]
    [XmlInclude(typeof(Types.Leo3))]
    [XmlInclude(typeof(Types.LeoRecord))]
    [XmlInclude(typeof(Types.Lex1))]
    [XmlInclude(typeof(Types.DCX))]
    [XmlInclude(typeof(Types.DV2))]
    [XmlInclude(typeof(Types.DV2_PS))]
    [XmlInclude(typeof(Types.DV2_Radtke))]
    [XmlInclude(typeof(Types.Castello))]
    [XmlInclude(typeof(Types.K114))]
    [XmlInclude(typeof(Types.K114_BT))]
    [XmlInclude(typeof(Types.Leo5))]
    [XmlInclude(typeof(Types.DCX_CTD))]
    [XmlInclude(typeof(Types.DV22_PP))]
    [XmlInclude(typeof(Device))]
    [XmlInclude(typeof(Channel))]
    [XmlInclude(typeof(PChannel))]
    [XmlInclude(typeof(TChannel))]
    [XmlInclude(typeof(SChannel))]
    [XmlInclude(typeof(CChannel))]
    [XmlInclude(typeof(AChannel))]
    [XmlInclude(typeof(ConductivityChannel))]
    [XmlInclude(typeof(VoltageChannel))]
    [XmlInclude(typeof(CurrentChannel))]
    [XmlInclude(typeof(Types.ProtocolFieldsHelper.F30Double))]
    [XmlInclude(typeof(Types.ProtocolFieldsHelper.FZero))]
    [XmlInclude(typeof(Types.ProtocolFieldsHelper.F100Boolean))]
    [XmlInclude(typeof(Types.ProtocolFieldsHelper.F100Nibble))]
    [XmlInclude(typeof(Types.ProtocolFieldsHelper.F100MaskedByte))]
    [XmlInclude(typeof(Types.ProtocolFieldsHelper.F32Boolean))]
    [XmlInclude(typeof(Types.ProtocolFieldsHelper.F32Nibble))]
    [XmlInclude(typeof(Types.ProtocolFieldsHelper.F32MaskedByte))]
    [XmlInclude(typeof(Types.ProtocolFieldsHelper.FByte))]
    [XmlInclude(typeof(Types.ProtocolFieldsHelper.FuInt16))]
    [XmlInclude(typeof(Types.ProtocolFieldsHelper.F100String))]
    [XmlInclude(typeof(Types.ProtocolFieldsHelper.FuInt32))]
    public class MeasureConfig
    {
        #region Private Fields

        // The lock is static, so start and stop work items of all MeasureConfig instances run one
        // at a time.
        private static readonly object _lockObj = new object();

        private TimeSpan measureInterval;
        // The DataCollector singleton is captured at construction and is the one StartMeasure and
        // StopMeasure register with.
        private readonly DataCollector dc;
        // The last call of StartMeasure or StopMeasure; their queued items may run in either order.
        private volatile bool startRequested;

        #endregion Private Fields

        #region Public Constructors

        // StartMeasureTime = DateTime.MinValue means "not started yet", and StartMeasure replaces
        // it with the current time. RunUnitlmeasureCount 0 means MeasureThread never stops on its
        // own count.
        public MeasureConfig()
        {
            MeasureDevices = new List<IDevice>();
            Connections = new List<IConnection>();
            ConnectionsDict = new List<DictionaryEntry>();
            measureInterval = TimeSpan.FromSeconds(1);
            dc = DataCollector.Instance;
            Data = new Dictionary<IConnection, List<MeasureData>>();
            Settings = new Settings();
            LockingMeasure = false;
            HoldOnlyCurrentValues = false;
            RunUnitlmeasureCount = 0;
            StartMeasureTime = DateTime.MinValue;
            UseRelativeTime = false;
        }

        #endregion Public Constructors

        #region Public Properties

        [XmlIgnore]
        public List<IDevice> MeasureDevices { get; set; }

        // The XML form of MeasureDevices, which is ignored because it is typed by interface. The
        // getter returns a new array. The setter replaces the list and casts each element, so an
        // element that is not an IDevice throws InvalidCastException.
        public object[] MeasureDevicesSer
        {
            get
            {
                var a = MeasureDevices.ToArray();
                return a;
            }
            set
            {
                MeasureDevices = new List<IDevice>();
                var ar = value;
                foreach (var o in ar)
                {
                    MeasureDevices.Add((IDevice)o);
                }
            }
        }

        // Filled by prepareXmlSerialisation with "deviceID:channelName" keys and the channel's
        // index as a string. finishXmlDeserialisation uses only the keys.
        public List<DictionaryEntry> ConnectionsDict { get; set; }

        // The channels MeasureThread samples, in order. MeasureThread locks this list for a whole
        // sampling round.
        [XmlIgnore]
        public List<IConnection> Connections { get; }

        // A zero interval is replaced by 2 ms. MeasureIntervallSerialize writes the field directly
        // and does not apply that replacement.
        [XmlIgnore]
        public TimeSpan MeasureInterval
        {
            get => measureInterval;
            set
            {
                measureInterval = value;
                //if measureInterval.Ticks==0 because lowest value is 1 millisec = 10000 ticks
                if (measureInterval.Ticks == 0)
                    measureInterval = new TimeSpan(0, 0, 0, 0, 2);
            }
        }

        // When greater than 0, MeasureThread calls StopMeasure once its completed rounds reach
        // this number. For example, 10 stops after the tenth round.
        public int RunUnitlmeasureCount { get; set; }

        // The interval stored as a tick count, so it survives XML round-tripping as a plain long.
        public long MeasureIntervallSerialize
        {
            get => measureInterval.Ticks;
            set
            {
                measureInterval = new TimeSpan(value);
            }
        }

        // Readings per channel, keyed by channel. addChannel creates the entries and removeChannel
        // leaves them in place, so exports and countMeasures still include removed channels.
        [XmlIgnore]
        public Dictionary<IConnection, List<MeasureData>> Data { get; set; }

        public string Name { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        public Settings Settings { get; set; }

        // Relative times in the exports are computed as reading time minus this value.
        public DateTime StartMeasureTime { get; set; }
        public bool UseRelativeTime { get; set; }
        public bool LockingMeasure { get; set; }
        // When true, AddMeasure keeps only the latest reading per channel, at index 0.
        public bool HoldOnlyCurrentValues { get; set; }

        // Changed only inside the locked work items of StartMeasure and StopMeasure, so it lags
        // behind the calls that queue them.
        [XmlIgnore]
        public bool Running { get; private set; }

        #endregion Public Properties

        #region Public Methods

        // Makes the next effective StartMeasure take a new start time, so relative times restart
        // from zero.
        public void reset_timer()
        {
            StartMeasureTime = DateTime.MinValue;
        }

        // AChannel, SChannel and CChannel with "calculation" 0 are not added. Any other channel is
        // appended without a duplicate check, so adding it twice makes MeasureThread read it twice
        // per round, while Data keeps a single list for it.
        public void addChannel(IConnection c)
        {
            bool filter_block = true;
            if (c is AChannel)
                filter_block = false;
            if (c is SChannel)
                filter_block = false;
            if (c is CChannel && ((CChannel)c).ConfigFields["calculation"].ToByte() == 0)
                filter_block = false;
            if (!filter_block)
                return;

            Connections.Add(c);

            //Dict Entry
            if (!Data.ContainsKey(c))
                Data.Add(c, new List<MeasureData>());
        }

        // Removes only the first occurrence from Connections. Its readings in Data are kept.
        public void removeChannel(Channel c)
        {
            Connections.Remove(c);
        }

        // Runs on a thread-pool thread, so Running may still be false when this returns. Checking
        // Running under the lock means repeated calls register only once, and a StopMeasure called
        // after this call wins whichever item runs first. An existing
        // StartMeasureTime is kept, so a restarted run continues its relative time unless
        // reset_timer was called.
        public void StartMeasure()
        {
            startRequested = true;
            ThreadPool.QueueUserWorkItem(a =>
            {
                lock (_lockObj)
                {
                    if (Running == false && startRequested)
                    {
                        // Only an unset (MinValue) start time is replaced, which is how a restart
                        // keeps its relative time base.
                        if (StartMeasureTime == DateTime.MinValue)
                            StartMeasureTime= DateTime.Now;
                        Running = true;
                        // DataCollector is registered before the saver and DataPersistent.
                        // StopMeasure undoes the same three steps.
                        dc.registerMeasureConfig(this);
                        // without a save path the saver would find no open file to write to
                        if (Settings.GetStr("SavePath", "") != "")
                            DataPersistent.Instance.addSaver(this, new CcsMeasurePersistent(this));
                        DataPersistent.Instance.registerMeasureConfig(this);
                    }
                }
            });
        }

        // The item acts only if the config is running and no StartMeasure was called after this
        // call, so a quick stop-then-start leaves the measurement running.
        public void StopMeasure()
        {
            startRequested = false;
            ThreadPool.QueueUserWorkItem(a =>
            {
                lock (_lockObj)
                {
                    if (Running == true && !startRequested)
                    {
                        Running = false;
                        dc.unregisterMeasureConfig(this);
                        DataPersistent.Instance.unregisterMeasureConfig(this);
                        DataPersistent.Instance.removeSaver(this);
                    }
                }
            });
        }

        /// <summary>
        /// adds a new measure
        /// </summary>
        /// <param name="c"></param>
        /// <param name="md"></param>
        public void AddMeasure(IConnection c, MeasureData md)
        {
            // Data[c] throws KeyNotFoundException for a channel that was never passed through
            // addChannel. With HoldOnlyCurrentValues, the first reading is stored normally and
            // later ones overwrite it.
            if (HoldOnlyCurrentValues)
            {
                if (Data[c].Count > 0)
                {
                    Data[c][0] = md;
                    return;
                }
            }
            Data[c].Add(md);
        }

        // Sums the list lengths of every channel in Data, including channels removed from
        // Connections.
        public int countMeasures()
        {
            var count = 0;
            foreach (var c in Data.Keys)
            {
                count += Data[c].Count;
            }
            return count;
        }

        /// <summary>
        /// Prepares the device list and connection entries for XML serialisation
        /// </summary>
        public void prepareXmlSerialisation()
        {
            // Both lists are rebuilt from Connections each time, so earlier contents do not pile
            // up. Each device is added and prepared once, however many of its channels are
            // selected.
            MeasureDevices.Clear();
            ConnectionsDict.Clear();

            //foreach device - connection pair
            foreach (var c in Connections)
            {
                if (!MeasureDevices.Contains(c.MeasureDevice))
                {
                    MeasureDevices.Add(c.MeasureDevice);
                    c.MeasureDevice.prepareXmlSerialisation();
                }

                // A device with ID "A1" and channel "P1" gives the key "A1:P1". IndexOf gives the
                // first position, so a channel listed twice gets the same index twice.
                var de = new DictionaryEntry(c.MeasureDevice.ID + ":" + c.Name, Connections.IndexOf(c).ToString());
                ConnectionsDict.Add(de);
            }
        }

        // Expects MeasureDevicesSer and ConnectionsDict to be filled by the XML reader. Every
        // device is marked Online. Two devices with the same ID make deviceIDDict.Add throw, and
        // that throw is outside the per-entry try.
        public void finishXmlDeserialisation()
        {
            var deviceIDDict = new Dictionary<string, IDevice>();

            //devices
            foreach (var dev in MeasureDevices)
            {
                dev.finishXmlDeserialisation();
                dev.Online = true;
                deviceIDDict.Add(dev.ID, dev);
            }

            //connections
            foreach (DictionaryEntry de in ConnectionsDict)
            {
                var mdsid = ((string)de.Key).Split(':');

                var deviceConnections = new List<IConnection>();
                var deviceId = mdsid[0];
                // Any exception while handling one entry skips that entry only. An example is a
                // key with no ':' making mdsid[1] out of range.
                try
                {
                    if (deviceIDDict.ContainsKey(deviceId))
                    {
                        deviceConnections = deviceIDDict[deviceId].Connections;
                    }
                    else
                    {
                        // An ID with no exact match takes the connections of a device whose ID
                        // starts with it. If several match, the last one enumerated wins.
                        foreach (var key in deviceIDDict.Keys)
                        {
                            if (key.StartsWith(deviceId))
                                deviceConnections = deviceIDDict[key].Connections;
                        }
                    }
                    // Matched channels go through addChannel, so filtered channel types are left
                    // out again and each kept channel gets an empty reading list.
                    foreach (var c in deviceConnections)
                    {
                        if (c.Name == mdsid[1])
                        {
                            addChannel(c);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        // Merges mc into this config: its channels are added if missing, its readings are appended
        // and sorted by time, and its settings overwrite keys of the same name.
        public void addMeasureConfig(MeasureConfig mc)
        {
            //Connections
            foreach (var c in mc.Connections)
            {
                if (!Connections.Contains(c))
                {
                    Connections.Add(c);
                    // a channel taken out by removeChannel kept its Data list
                    if (!Data.ContainsKey(c))
                        Data.Add(c, new List<MeasureData>());
                }
                // Each non-empty list of mc gets a NaN reading 1 ms before its first and 1 ms
                // after its last value, unless those are already NaN. After sorting, this shows a
                // gap where the two recordings meet. mc's own lists are changed too.
                if (mc.Data[c].Count > 0)
                {
                    if (!double.IsNaN(mc.Data[c][0].Value))
                        mc.Data[c].Insert(0, new MeasureData(mc.Data[c][0].Time.AddMilliseconds(-1), double.NaN));
                    if (!double.IsNaN(mc.Data[c][mc.Data[c].Count - 1].Value))
                        mc.Data[c].Add(new MeasureData(mc.Data[c][mc.Data[c].Count - 1].Time.AddMilliseconds(1), double.NaN));
                }
                Data[c].AddRange(mc.Data[c]);
                Data[c].Sort(new MeasureDataComparer<MeasureData>());
            }

            //Settings
            foreach (var de in mc.Settings.Data)
            {
                Settings.Set(de.Key, de.Value);
            }
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Passes the config to MeasureDone handlers.
    /// </summary>
    internal class MeasureConfigEventArgs : EventArgs
    {
        #region Public Constructors

        public MeasureConfigEventArgs(MeasureConfig mc)
        {
            MC = mc;
        }

        #endregion Public Constructors

        #region Public Properties

        public MeasureConfig MC { get; set; }

        #endregion Public Properties
    }

    /// <summary>
    /// One reading. Value NaN marks a failed reading or the start or end of a gap, and the exports
    /// write it as "#NV".
    /// </summary>
    public class MeasureData
    {
        #region Public Constructors

        public MeasureData(DateTime time, double value)
        {
            Time = time;
            Value = value;
        }

        #endregion Public Constructors

        #region Public Properties

        public double Value { get; }
        public DateTime Time { get; set; }

        #endregion Public Properties
    }

    /// <summary>
    /// Orders readings by Time alone. List.Sort is not stable, so readings with equal times may
    /// change order.
    /// </summary>
    public class MeasureDataComparer<T> : IComparer<T> where T : MeasureData
    {
        #region Public Methods

        public int Compare(T value1, T value2)
        {
            return value1.Time.CompareTo(value2.Time);
        }
        #endregion Public Methods
    }

    /// <summary>
    /// Samples one MeasureConfig over one communication on a dedicated thread. Only channels whose
    /// Connection is Com are read, so several instances can share a config, one per port.
    /// </summary>
    internal class MeasureThread
    {
        #region Private Fields

        private bool run;
        /// <summary>
        /// True only while waiting between rounds, so stopMeasure can abort the thread there
        /// instead of waiting out the interval.
        /// </summary>
        private bool isInSleep;
        private readonly Thread t;
        /// <summary>
        /// Counts completed rounds, including rounds in which no channel matched Com.
        /// </summary>
        private long measureCount;

        #endregion Private Fields

        #region Public Constructors

        public MeasureThread(MeasureConfig mc, Communication.ICommunication com)
        {
            MC = mc;
            Com = com;
            t = new Thread(Measure);
            t.Priority= ThreadPriority.Highest;
            isInSleep = false;
            measureCount = 0;
        }

        #endregion Public Constructors

        #region Public Events

        public event EventHandler MeasureDone;

        #endregion Public Events

        #region Public Properties

        public MeasureConfig MC { get; set; }

        public ThreadState State => t.ThreadState;

        public Communication.ICommunication Com { get; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// A Thread can be started only once, so after it stops, a new MeasureThread is needed to
        /// measure again.
        /// </summary>
        public void startMeasure()
        {
            run = true;
            t.Start();
        }

        /// <summary>
        /// If the thread is not sleeping, clearing run stops the loop before the next channel or
        /// round. A round already in progress skips its remaining channels.
        /// </summary>
        public void stopMeasure()
        {
            run = false;
            //if thread is in sleeping, it abort directly
            if (isInSleep)
                t.Abort();
        }

        public void AbortMeasure()
        {
            t.Abort();
        }

        /// <summary>
        /// The catch ends an abort quietly, and the finally block closes every series in both the
        /// abort case and the normal case.
        /// </summary>
        public void Measure()
        {
            try
            {
                while (run)
                {
                    // The deadline is set before the round, so the interval counts from round
                    // start. With a 1 s interval and a 300 ms round, the thread sleeps 700 ms. A
                    // round longer than the interval is followed at once by the next.
                    var starttime = DateTime.Now.Add(MC.MeasureInterval);

                    lock (MC.Connections)
                    {
                        foreach (var c in MC.Connections)
                        {
                            // only measure if it is on the same communication as this thread (do not measure e.g. RS485 devices if this thread is for a COM Port)
                            if (c.Connection == Com && run)
                            {
                                MeasureData md = null;
                                try
                                {
                                    md = c.Measure();
                                    // A null reading means the device did not answer and marks it
                                    // offline. An IOException leaves Online as it was.
                                    if (md != null)
                                    {
                                        c.MeasureDevice.Online = true;
                                    }
                                    else
                                    {
                                        c.MeasureDevice.Online = false;
                                    }
                                }
                                catch (Communication.Exceptions.crcException)
                                {
                                    c.MeasureDevice.Online = false;
                                }
                                catch (TimeoutException)
                                {
                                    c.MeasureDevice.Online = false;
                                }
                                catch (System.IO.IOException)
                                {
                                }

                                // Every round stores a reading for each matching channel. A
                                // failure becomes NaN at the current time.
                                if (md == null)
                                    md = new MeasureData(DateTime.Now, double.NaN);

                                MC.AddMeasure(c, md);
                            }
                        }
                    }

                    measureCount++;
                    MeasureDone?.Invoke(this, new MeasureConfigEventArgs(MC));

                    // StopMeasure only queues unregistration. This loop keeps running until run is
                    // cleared.
                    if (MC.RunUnitlmeasureCount > 0 && MC.RunUnitlmeasureCount <= measureCount)
                        MC.StopMeasure();

                    if (run)
                    {
                        isInSleep = true;
                        // If the round overran the deadline, the wait is negative and no sleep
                        // happens.
                        var waittime = starttime - DateTime.Now;
                        if (waittime.Ticks > 0)
                            Thread.Sleep(waittime);
                        isInSleep = false;
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                // Appends a NaN reading at stop time to every channel of MC whose last reading is
                // a number, marking where the run ended. This covers all channels, not only those
                // on Com.
                foreach (var c in MC.Connections)
                {
                    if (MC.Data[c].Count > 0)
                    {
                        if (!double.IsNaN(MC.Data[c][MC.Data[c].Count - 1].Value))
                            MC.AddMeasure(c, new MeasureData(DateTime.Now, double.NaN));
                    }
                }
            }
        }

        #endregion Public Methods
    }
}
