using System;
using MitaTix.Shared.WaterCalculation.RecordCalculation;
using Xunit;

namespace MitaTix.Shared.WaterCalculation.Tests
{
    public class DeviceRecordDurationTests
    {
        private readonly IDeviceRecordDuration _duration = new DeviceRecordDuration();

        [Fact]
        public void MemoryLastsForTheSetsOfAllButOnePage()
        {
            // 100 pages × 14 sets / 2 channels = 700 cycles, the first one at time zero.
            Assert.Equal(TimeSpan.FromMinutes(699), _duration.Calculate(TimeSpan.FromMinutes(1), 101, 2));
        }

        [Fact]
        public void ShortIntervalsAreCountedPageByPageAndNeverLastLongerThanALongerInterval()
        {
            // Below 15 s the first channel takes two places after a page's first set: 500 cycles.
            Assert.Equal(TimeSpan.FromSeconds(10 * 499), _duration.Calculate(TimeSpan.FromSeconds(10), 101, 2));
            Assert.True(_duration.Calculate(TimeSpan.FromSeconds(16), 101, 2) > _duration.Calculate(TimeSpan.FromSeconds(15), 101, 2));
        }

        [Fact]
        public void LessThanOneCycleGivesZero()
        {
            Assert.Equal(TimeSpan.Zero, _duration.Calculate(TimeSpan.FromMinutes(1), 1, 2));
        }
    }
}
