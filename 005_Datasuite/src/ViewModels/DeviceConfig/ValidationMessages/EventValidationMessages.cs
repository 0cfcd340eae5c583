/*
 * Implements IEventValidationMessages by returning a localized resource string on each read.
 */
using Datasuite.Properties;
using MitaTix.Shared.Entities.Validation;
// ReSharper disable InheritdocConsiderUsage

namespace Datasuite.ViewModels.DeviceConfig.ValidationMessages
{
    public class EventValidationMessages : IEventValidationMessages
    {
        /// <summary>
        /// Detection and measure intervals share the same two resource texts, so their messages
        /// read alike.
        /// </summary>
        public string DetectionIntervalMustBeBiggerThanZero => Resources.Validation_IntervalMustBeBigger0;

        public string DetectionIntervalMustBeShorterThan => Resources.Validation_IntervalMustBeShorterThan18h12m16s;

        public string MeasureIntervalMustBeBiggerThanZero => Resources.Validation_IntervalMustBeBigger0;

        public string MeasureIntervalMustBeShorterThan => Resources.Validation_IntervalMustBeShorterThan18h12m16s;

        public string MeasurementsForAverageBetween1And255 => Resources.Validation_MeasurementsForAverageMustBeBetween1And255;

        public string MeasurementsForAverageMustBeSmallerThanInterval => Resources.Validation_MeasurementsForAverageMustBeSmallerThanInterval;
    }
}
