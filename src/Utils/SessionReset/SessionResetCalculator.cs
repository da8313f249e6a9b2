/*
 * Returns the UTC calendar date of the latest local midnight, but only while utcNow lies within
 * the first windowMinutes after that midnight in the given time zone; otherwise it returns null.
 */
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Utils.SessionReset;

public static class SessionResetCalculator
{
    public static DateTime? GetResetUtcDateIfInMidnightWindow(DateTime utcNow, string timezone, ITimezoneHelper timezoneHelper, int windowMinutes = 5)
    {
        // A window of zero or less falls back to five minutes.
        if (windowMinutes <= 0)
        {
            windowMinutes = 5;
        }

        if (timezone == null)
        {
            timezone = "America/Los_Angeles";
        }

        DateTime localDateTime = timezoneHelper.ConvertToLocalTime(utcNow, timezone);
        if (localDateTime.Hour != 0 || localDateTime.Minute >= windowMinutes)
        {
            return null;
        }

        DateTime currentLocalDate = localDateTime.Date;
        DateTime localMidnight = new DateTime(currentLocalDate.Year, currentLocalDate.Month, currentLocalDate.Day, 0, 0, 0, DateTimeKind.Unspecified);
        DateTime midnightUtc = timezoneHelper.ConvertToUtc(localMidnight, timezone);
        // If local midnight converts to 08:00 UTC, the result is that UTC date at 00:00 with kind
        // Utc.
        return DateTime.SpecifyKind(midnightUtc, DateTimeKind.Utc).Date;
    }
}
