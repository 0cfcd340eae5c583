namespace MitaTix.Shared.WaterCalculation.Calibration
{
    /// <summary>
    /// Handed to the device calibration model; no member is called on it yet.
    /// </summary>
    public interface ICalibrationCalculator
    {
    }
}
