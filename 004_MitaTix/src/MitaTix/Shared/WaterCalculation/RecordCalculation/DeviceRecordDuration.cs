/*
 * Computes a recording duration from a sampling interval, a page count and a channel count, with
 * fourteen data sets per page. For intervals of 15 seconds or more, the number of cycles is the
 * data sets divided by channels. Shorter intervals are counted by simulating how slots fill page
 * by page. The result is the interval times one less than the cycle count.
 */
using System;

namespace MitaTix.Shared.WaterCalculation.RecordCalculation
{
    public class DeviceRecordDuration : IDeviceRecordDuration
    {
        private const int DataSetsPerPage = 14;

        public TimeSpan Calculate(TimeSpan interval, int memorySize, int channels)
        {
            if (channels == 0 || memorySize == 0 || interval.TotalMilliseconds <= 0)
            {
                return new TimeSpan(0, 0, 0, 0);
            }

            // One page fewer than memorySize is counted, so memorySize 101 gives 100 pages and
            // 1400 data sets.
            memorySize--;
            var dataSetsAvailable = memorySize * DataSetsPerPage;
            int possibleMeasurementCycles;

            // if interval is less than required, real measurements are done, equidistant pressures cannot reach 
            // every page and we have to calculate pressures per page
            if (interval.TotalSeconds < 15)
            {
                var page = 0;
                var p = 0;
                double count = 0;

                while (page < memorySize)
                {
                    for (var ch = 1; ch <= channels; ch++)
                    {
                        if (p >= DataSetsPerPage)
                        {
                            page++;
                            p = 0;
                            if (page >= memorySize)
                            {
                                break;
                            }
                        }

                        // Channel 1 takes one slot at a page start and two slots after that; once
                        // p passes 12 it moves to the next page at p 1. With one channel and
                        // memorySize 2 this counts 8 cycles, so a 10-second interval yields 70
                        // seconds.
                        if (ch == 1)
                        {
                            if (p == 0)
                            {
                                p++;
                            }
                            else if (p <= 12)
                            {
                                p += 2;
                            }
                            else
                            {
                                page++;
                                p = 1;
                            }
                        }
                        else
                        {
                            p++;
                        }
                        // Each channel adds 1/channels, so count grows by one per full round over
                        // all channels, and the later int cast drops a partial round.
                        count += 1.0 / channels;
                    }
                }

                possibleMeasurementCycles = (int)count;
            }
            else
            {
                // Example: 100 pages, 2 channels and a 60-second interval give 700 cycles and 699
                // minutes.
                possibleMeasurementCycles = dataSetsAvailable / channels;
            }

            // Less than one cycle fits: zero, not a negative duration.
            var durationTicks = interval.Ticks * Math.Max(possibleMeasurementCycles - 1, 0);
            var duration = TimeSpan.FromTicks(durationTicks);

            return duration;
        }
    }
}
