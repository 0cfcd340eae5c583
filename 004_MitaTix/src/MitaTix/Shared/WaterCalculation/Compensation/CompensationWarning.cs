/*
 * Abstract base for compensation warnings; each subclass reports one fixed warning type.
 */
namespace MitaTix.Shared.WaterCalculation.Compensation
{
    public abstract class CompensationWarning
    {
        public abstract CompensationWarningType WarningType { get; }
        
    }
}
