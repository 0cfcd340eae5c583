/*
 * Checks that ValidatableEvent revalidates on each property set and reports messages per property,
 * taken from the IEventValidationMessages it is given. The private Messages class supplies short
 * fixed texts to compare against.
 */
using System;
using System.Linq;
using MitaTix.Shared.Entities.EventTrigger;
using MitaTix.Shared.Entities.Validation;
using Xunit;

namespace MitaTix.Shared.Entities.Tests
{
    public class ValidatableEventTests
    {
        private class Messages : IEventValidationMessages
        {
            public string DetectionIntervalMustBeBiggerThanZero => "detection > 0";
            public string DetectionIntervalMustBeShorterThan => "detection too long";
            public string MeasureIntervalMustBeBiggerThanZero => "measure > 0";
            public string MeasureIntervalMustBeShorterThan => "measure too long";
            public string MeasurementsForAverageBetween1And255 => "average 1..255";
            public string MeasurementsForAverageMustBeSmallerThanInterval => "average > interval";
        }

        [Fact]
        public void IntervalAndAverageLimitsAreReported()
        {
            var ev = new ValidatableEvent(new Event { DetectionInterval = TimeSpan.FromMinutes(1), MeasureInterval = TimeSpan.FromMinutes(1), MeasurementsForAverage = 1 }, new Messages());
            Assert.False(ev.HasErrors);

            // 65536 s is one past the accepted limit, while 65535 s passes further down.
            ev.DetectionInterval = TimeSpan.FromSeconds(65536);
            ev.MeasureInterval = TimeSpan.FromSeconds(10);
            // 11 exceeds the 10 s measure interval but not the detection interval, so this is what
            // yields "average > interval".
            ev.MeasurementsForAverage = 11;

            Assert.Equal(new[] { "detection too long" }, ev.GetErrors(nameof(ev.DetectionInterval)).Cast<string>());
            Assert.Empty(ev.GetErrors(nameof(ev.MeasureInterval)).Cast<string>());
            Assert.Equal(new[] { "average > interval" }, ev.GetErrors(nameof(ev.MeasurementsForAverage)).Cast<string>());

            ev.DetectionInterval = TimeSpan.FromSeconds(65535);
            // 0 is outside 1..255, and only the range message is reported, not the interval one.
            ev.MeasurementsForAverage = 0;
            Assert.Equal(new[] { "average 1..255" }, ev.GetErrors(nameof(ev.MeasurementsForAverage)).Cast<string>());
            // Setting DetectionInterval back to 65535 s clears its error.
            Assert.Empty(ev.GetErrors(nameof(ev.DetectionInterval)).Cast<string>());
        }
    }
}
