/*
 * Reads a device's stored measurements: first a table of content of headers, then one measurement
 * per chosen header, optionally with an IANA time zone name and a cancellation token, while
 * ProgressChanged reports integer progress.
 */
using System;
using System.Threading;
using MitaTix.Shared.Entities.Device;
using System.Collections.ObjectModel;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.DeviceCommunication.ReadMeasurement
{
    public interface IReadMeasurement
    {
        ObservableCollection<MeasurementFileFormatHeader> ReadTableOfContent(IDevice device);
        ObservableCollection<MeasurementFileFormatHeader> ReadTableOfContent(IDevice device, string ianaTimeZoneName);

        MeasurementFileFormat ReadSingleMeasurement(IDevice device, MeasurementFileFormatHeader header, CancellationToken cancellationToken = default);
        MeasurementFileFormat ReadSingleMeasurement(IDevice device, MeasurementFileFormatHeader header, string ianaTimeZoneName, CancellationToken cancellationToken = default);

        event EventHandler<int> ProgressChanged;
    }

    /// <summary>
    /// Enumerates kinds of data package; nothing in the interface above uses it.
    /// </summary>
    public enum GarvizaDataPackageType
    {
        DataPackage = 0,
        DataPackageWithDeltaTime = 1,
        DataPackageWithText = 2,
        DataPackageEmpty = 3,
        DataPackageError = 4
    }
}
