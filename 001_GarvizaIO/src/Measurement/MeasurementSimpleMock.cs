/*
 * Produces a random number every 500 ms on a thread started by Start, pushes its text onto Data
 * and raises DataReceived, until Stop clears the shared flag. Like the device measurement,
 * MostRecentData peeks at the newest entry and DataCount counts all of them.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Garviza.IO.Measurement
{
    public class MeasurementSimpleMock : IMeasurement
    {
        private bool _isOkToRun;
        
        public MeasurementSimpleMock()
        {
            Data = new ConcurrentStack<string>();
            _isOkToRun = false;
        }

        public void Start()
        {
            _isOkToRun = true;
            // Each Start creates a new thread. Two Starts without a Stop run two producers that
            // share one flag.
            var thread = new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                while(_isOkToRun)
                {
                    Thread.Sleep(500);
                    // A new Random is created on every tick rather than kept for the thread.
                    var rand = new Random().NextDouble();
                    var valSp = rand.ToString();
                    Data.Push(valSp);
                    OnDataReceived();
                }
            });
            thread.Start();
        }

        private void OnDataReceived()
        {            
            DataReceived?.Invoke(this, EventArgs.Empty);
        }

        public void Stop() {
            _isOkToRun = false;
        }

        public ConcurrentStack<string> Data { get; }
        public int DataCount => Data.Count;
        public string MostRecentData => Data.TryPeek(out var result) ? result : string.Empty;

        public event EventHandler DataReceived;
    }
}
