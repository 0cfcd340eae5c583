using Garviza.IO.Communication;
using Garviza.IO.Devices;

namespace Garviza.IO.Measurement.OldMeasurement
{
    /// <summary>A measured channel: its device, its port and one reading.</summary>
    public interface IConnection
    {
        string Name { get; }
        int Number { get; }
        string Unit { get; }
        IDevice MeasureDevice { get; }
        ICommunication Connection { get; }
        MeasureData Measure();
    }

    /// <summary>Saves a running measurement while it runs.</summary>
    public interface IMeasurePersistent
    {
        void StartAutoSave();
        void EndAutoSave();
    }
}
