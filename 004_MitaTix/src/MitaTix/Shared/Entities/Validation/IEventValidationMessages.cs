/*
 * Six read-only message texts: a too-small and a too-long text each for the detection and measure
 * intervals, and two for the count of averaged measurements.
 */
namespace MitaTix.Shared.Entities.Validation
{
    /// <summary>The texts a <see cref="EventTrigger.ValidatableEvent"/> reports.</summary>
    public interface IEventValidationMessages
    {
        string DetectionIntervalMustBeBiggerThanZero { get; }

        string DetectionIntervalMustBeShorterThan { get; }

        string MeasureIntervalMustBeBiggerThanZero { get; }

        string MeasureIntervalMustBeShorterThan { get; }

        string MeasurementsForAverageBetween1And255 { get; }

        string MeasurementsForAverageMustBeSmallerThanInterval { get; }
    }
}
