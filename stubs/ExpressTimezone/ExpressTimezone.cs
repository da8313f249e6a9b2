// A stand-in for the ExpressTimezone package, which is not on NuGet. It holds only the members
// the project calls and hands them on to TimeZoneInfo (IANA ids, e.g. "America/Los_Angeles").
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExpressTimezone
{
    public static class ExpressTimeZone
    {
        /// <summary>
        /// Converts a UTC time to the wall-clock time of the given zone.
        /// </summary>
        public static DateTime UTCToRegionalTime(DateTime dateTime, string ianaId)
        {
            TimeZoneInfo zone = FindZone(ianaId);
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc), zone);
        }

        /// <summary>
        /// Converts a wall-clock time of the given zone to UTC.
        /// </summary>
        public static DateTime RegionalTimeToUTC(DateTime dateTime, string ianaId)
        {
            TimeZoneInfo zone = FindZone(ianaId);
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified), zone);
        }

        // A blank id is taken as UTC; an unknown id throws TimeZoneNotFoundException.
        private static TimeZoneInfo FindZone(string ianaId)
        {
            return string.IsNullOrWhiteSpace(ianaId) ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(ianaId);
        }

        /// <summary>
        /// The ids of all time zones the machine knows.
        /// </summary>
        public static IEnumerable<string> AllTimezones()
        {
            return TimeZoneInfo.GetSystemTimeZones().Select(z => z.Id);
        }
    }
}
