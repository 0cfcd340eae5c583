/*
 * Implements the calibration calculator interface, which declares no members, with an empty body.
 */
namespace MitaTix.Shared.WaterCalculation.Calibration
{
    public class CalibrationCalculator : ICalibrationCalculator
    {
    }
}
