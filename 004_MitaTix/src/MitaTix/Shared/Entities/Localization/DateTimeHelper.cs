using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;

namespace MitaTix.Shared.Entities.Localization
{
    /// <summary>Shows UTC times in an IANA time zone (e.g. "Europe/Berlin"), by the tz database NodaTime carries.</summary>
    public class DateTimeHelper
    {
        private readonly DateTimeZone _zone;

        /// <param name="ianaTimeZoneName">The zone; null or an unknown name means the zone of this computer.</param>
        public DateTimeHelper(string ianaTimeZoneName)
        {
            _zone = (ianaTimeZoneName == null ? null : DateTimeZoneProviders.Tzdb.GetZoneOrNull(ianaTimeZoneName))
                    ?? DateTimeZoneProviders.Tzdb.GetSystemDefault();
        }

        /// <summary>The wall-clock time in the zone at a UTC time (Kind Unspecified).</summary>
        public DateTime LocalizeDateTime(DateTime utcDateTime) =>
            Instant.FromDateTimeUtc(DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc)).InZone(_zone).ToDateTimeUnspecified();

        /// <summary>The UTC time of a wall-clock time in the zone (leniently across clock changes).</summary>
        public DateTime ToUtcDateTime(DateTime localDateTime) =>
            LocalDateTime.FromDateTime(localDateTime).InZoneLeniently(_zone).ToDateTimeUtc();

        /// <summary>All IANA zone names, sorted.</summary>
        public static ICollection<string> GetIanaTimeZoneNames() => DateTimeZoneProviders.Tzdb.Ids.OrderBy(x => x).ToList();

        /// <summary>The IANA name of this computer's time zone.</summary>
        public static string GetLocalSystemIanaTimeZoneName() => DateTimeZoneProviders.Tzdb.GetSystemDefault().Id;
    }
}
