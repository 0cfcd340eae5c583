/*
 * Compensation warning with no data beyond its type, which is always UnrealisticAirPressure.
 */
namespace MitaTix.Shared.WaterCalculation.Compensation
{
    public class UnrealisticAirPressureWarning : CompensationWarning
    {
        public override CompensationWarningType WarningType => CompensationWarningType.UnrealisticAirPressure;
    }
}
