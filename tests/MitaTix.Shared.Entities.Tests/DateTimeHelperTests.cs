/*
 * Checks that DateTimeHelper converts UTC to Europe/Berlin local time across both daylight-saving
 * changes, and that its zone list contains Berlin and the system's own zone.
 */
using System;
using MitaTix.Shared.Entities.Localization;
using Xunit;

namespace MitaTix.Shared.Entities.Tests
{
    public class DateTimeHelperTests
    {
        [Fact]
        public void LocalTimeFollowsTheDaylightSavingChange()
        {
            var berlin = new DateTimeHelper("Europe/Berlin");

            // One minute before the spring change, local time is UTC+1. At the change it jumps to
            // UTC+2, so local 02:xx never appears.
            Assert.Equal(new DateTime(2024, 3, 31, 1, 59, 0), berlin.LocalizeDateTime(new DateTime(2024, 3, 31, 0, 59, 0, DateTimeKind.Utc)));
            Assert.Equal(new DateTime(2024, 3, 31, 3, 0, 0), berlin.LocalizeDateTime(new DateTime(2024, 3, 31, 1, 0, 0, DateTimeKind.Utc)));
            // After the autumn change, 01:30 UTC maps to 02:30 at UTC+1, which is the second pass
            // through that hour.
            Assert.Equal(new DateTime(2024, 10, 27, 2, 30, 0), berlin.LocalizeDateTime(new DateTime(2024, 10, 27, 1, 30, 0, DateTimeKind.Utc)));
            Assert.Contains("Europe/Berlin", DateTimeHelper.GetIanaTimeZoneNames());
            Assert.Contains(DateTimeHelper.GetLocalSystemIanaTimeZoneName(), DateTimeHelper.GetIanaTimeZoneNames());
        }
    }
}
