using System;
using System.Diagnostics;
using Datasuite.Models.DataRecord;
using MitaTix.Shared.Entities.FileFormat;

namespace Datasuite.Services.LiveData
{
    /// <summary>
    /// Records the live values of the selected device into a record that is saved regularly.
    /// </summary>
    public interface ILiveMeasurementService
    {
        event EventHandler<Measurements> DataReceived;
        DataRecord Record { get; set; }
        bool IsRunning { get; }
        bool IsPaused { get; }
        bool HasSaveFile { get; }
        Stopwatch RecordingTimer { get; }
        void Start(int measureInterval, int saveInterval, string recordName);
        void Start(DataRecord record, int measureInterval, int saveInterval, string recordName);
        void Pause();
        void Stop();
        void SaveMeasurement();
    }
}
