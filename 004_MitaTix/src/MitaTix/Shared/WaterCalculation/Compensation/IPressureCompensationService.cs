/*
 * Takes two measurement files and a channel type for each. One method returns a compensation
 * result for preview; the other returns a measurement file, steered by two flags.
 */
using MitaTix.Shared.Entities.Channel;
using MitaTix.Shared.Entities.FileFormat;

namespace MitaTix.Shared.WaterCalculation.Compensation
{
    public interface IPressureCompensationService
    {
        CompensationResult PreviewCompensation(MeasurementFileFormat measurement1, MeasurementFileFormat measurement2, ChannelType channel1, ChannelType channel2);

        MeasurementFileFormat CompensateMeasurement(MeasurementFileFormat measurement1, MeasurementFileFormat measurement2, ChannelType channel1, ChannelType channel2, bool importBaro, bool calculatePd);
    }
}
