using System;
using System.Collections.Concurrent;

namespace Garviza.IO.Measurement
{
    /// <summary>A source of current-value snapshots, newest on top of Data.</summary>
    public interface IMeasurement
    {
        event EventHandler DataReceived;
        void Start();
        void Stop();
        ConcurrentStack<string> Data { get; }
        int DataCount { get; }
        string MostRecentData { get; }
    }
}
