/*
 * Compensation warning with no data beyond its type, which is always PressureRange.
 */
namespace MitaTix.Shared.WaterCalculation.Compensation
{
    public class PressureRangeWarning : CompensationWarning
    {
        public override CompensationWarningType WarningType => CompensationWarningType.PressureRange;
    }
}
