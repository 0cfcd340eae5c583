/*
 * Runs a live measurement over the channels of the devices that the user system reports as
 * connected, and publishes each round of readings as one text block. Start clears the reused
 * config, adds the channels of every device whose name lacks "K114", sets the interval, starts a
 * background polling thread and only then starts the config's measurement. The polling thread and
 * Start/Stop share the _isOkToMeasure flag. While the flag holds, the thread reads each online
 * channel's first stored value, joins them as "name : value" lines, pushes the block onto Data and
 * raises DataReceived. Data is a stack, so MostRecentData peeks at the newest block.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Garviza.IO.Devices;
using Garviza.IO.Devices.Channels;
using Garviza.IO.UserSystem;
using Garviza.IO.Measurement.OldMeasurement;
using Garviza.IO.Communication;

namespace Garviza.IO.Measurement
{
    public class Measurement : IMeasurement
    {
        public event EventHandler DataReceived;

        private bool _isOkToMeasure;
        private ControlCenter _cc;
        private CommunicationManager _com;
        private readonly MeasureConfig _mc;
        private readonly WindowsPCUserSystem _userSystem;

        public Measurement(IUserSystem userSystem)
        {
            // The cast throws InvalidCastException for any IUserSystem that is not a
            // WindowsPCUserSystem, so the constructor accepts only that implementation.
            _userSystem = (WindowsPCUserSystem)userSystem;
            Data = new ConcurrentStack<string>();
            _isOkToMeasure = false;
            // This single config is created once and reused by every Start and Stop of this
            // instance.
            _mc = ControlCenter.Instance.CreateMeasureConfig();
        }

        ~Measurement()
        {
            _isOkToMeasure = false;
        }

        public void Start()
        {
            _isOkToMeasure = true;
            // the config is reused, so a restart adds the channels anew instead of a second time
            _mc.Connections.Clear();
            DoMeasureConfigStuff(_mc);
        }
        
        public void Stop()
        {
            _isOkToMeasure = false;
            // Running may not be set yet right after Start: StopMeasure checks it in its turn
            _mc.StopMeasure();
        }
        
        private void OnDataReceived()
        {
            DataReceived?.Invoke(this, EventArgs.Empty);
        }

        public string MostRecentData
        {
            get
            {
                // An empty stack gives string.Empty rather than null.
                if (!Data.TryPeek(out var result))
                {
                    return string.Empty;
                }
                return result;
            }
        }

        public int DataCount => Data.Count;

        public void DoTheCcs30Stuff()
        {
            _cc = ControlCenter.Instance;
            _com = CommunicationManager.Instance;
        }

        public ConcurrentStack<string> Data { get; }

        public ConnectedDevice ConnectedDevice { get; set; }

        /// <summary>
        /// Each call overwrites ConnectedDevice, so after the loop in DoMeasureConfigStuff it
        /// describes the last device that was added. Range is filled from the device's ID.
        /// </summary>
        private void AddTransmitter(Device t)
        {
            ConnectedDevice = new ConnectedDevice
            {
                Address = t.Address.ToString(),
                Connection = t.ComName,
                DeviceId = t.DeviceId,
                Range = t.ID,
                Name = t.Name,
                Device = t
            };
        }

        /// <summary>
        /// Replaces ConnectedDevice with a placeholder whose Address reads " ... disconnected." and
        /// whose Device is null.
        /// </summary>
        private void RemoveTransmitter(Device t)
        {
            ConnectedDevice = new ConnectedDevice
            {
                Address = " ... disconnected.",
                Connection = "",
                DeviceId = "",
                Range = "",
                Name = "",
                Device = null
            };
        }
        
        private void DoMeasureConfigStuff(MeasureConfig measureConfig)
        {
            measureConfig.Name = "Current Values";
            measureConfig.LockingMeasure = false;
            measureConfig.HoldOnlyCurrentValues = true;
            
            foreach (var t in _userSystem.ConnectedDevices.Values)
            {
                // A device whose name contains "K114" is skipped together with all of its
                // channels.
                if (!t.Name.Contains("K114"))
                {
                    AddTransmitter(t);
                    foreach (var d in t.Channels.Values)
                    {
                        measureConfig.addChannel(d);
                    }
                }
            }

            // The interval grows by 50 ms per channel and is at least 1000 ms. For example, 10
            // channels give 500, raised to 1000 ms, and 30 channels give 1500 ms.
            measureConfig.MeasureInterval = TimeSpan.FromMilliseconds(Math.Max(1000, measureConfig.Connections.Count * 50));
            // The polling thread starts before StartMeasure. Its first pause of 1100 ms gives the
            // measurement time to deliver values.
            ActualizeValue(measureConfig);
            measureConfig.StartMeasure();
            return;
        }
        
        private void ActualizeValue(MeasureConfig measureConfig)
        {
            var thread = new Thread(() => DoWorks(measureConfig))
            {
                IsBackground = true
            };
            thread.Start();
        }

        private void DoWorks(MeasureConfig measureConfig)
        {
            Thread.Sleep(1100);
            // The flag is checked only once per round. After Stop, the round in progress still
            // sleeps, pushes its block and raises the event.
            while (_isOkToMeasure)
            {
                Thread.Sleep(measureConfig.MeasureInterval);                
                if (measureConfig.Connections.Count != 0)
                {
                    var strList = new System.Collections.Generic.List<string>(measureConfig.Connections.Count);
                    var chNames = new System.Collections.Generic.List<string>();
                    foreach (Channel ch in measureConfig.Connections)
                    {
                        if (ch.Trans.Online)
                        {
                            // Only the element at index 0 of each channel is shown. A channel with
                            // no samples or a null first entry is left out of the block.
                            if (measureConfig.Data[ch].Count != 0)
                            {
                                if (measureConfig.Data[ch][0] == null) continue;
                                var v = measureConfig.Data[ch][0].Value;
                                double.IsNaN(v);
                                chNames.Add(ch.Name);
                                strList.Add(v.ToString());
                            }
                        }
                    }

                    // Builds one line per channel, e.g. "ch1 : 2.5" followed by
                    // Environment.NewLine; chNames and strList are filled in step, so index i
                    // pairs a name with its value.
                    var valStr = "";
                    for (var i = 0; i < chNames.Count; i++)
                    {
                        valStr += chNames[i] + " : " + strList.ToArray()[i] + Environment.NewLine;
                    }

                    // A block is pushed every round that has channels, even an empty string when
                    // no channel was online.
                    Data.Push(valStr);
                    OnDataReceived();
                }
            }
        }
    }
}
