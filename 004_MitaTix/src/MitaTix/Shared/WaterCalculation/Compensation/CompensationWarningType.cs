/*
 * Three warning kinds, numbered 0, 1 and 2 in declaration order.
 */
namespace MitaTix.Shared.WaterCalculation.Compensation
{
    public enum CompensationWarningType
    {
        SeparateTimeFrame,
        UnrealisticAirPressure,
        PressureRange
    }
}
