/*
 * Resolves and applies a user's organization timezone: GetTimezone reads the zone name from the
 * database, and the conversion and formatting methods pass it to ExpressTimeZone, falling back to
 * America/Los_Angeles.
 */
using System.Globalization;
using e_signature_dotnet.Configurations.DataAccess;
using Microsoft.EntityFrameworkCore;
using ExpressTimezone;
namespace e_signature_dotnet.Utils;

public static class TimezoneHelper
{
     public static async Task<string> GetTimezone(int userId, int? orgId, DatabaseContext dbContext)
    {
        // Only an organization that matches both the given id and the owning user counts; with no
        // match, the same Los Angeles zone that the other methods assume is returned.
        var org = await dbContext.Organizations
                                        .Where(u => u.Id == orgId && u.UserId == userId)
                                        .FirstOrDefaultAsync();
        return org != null ? org.TimeZone : "America/Los_Angeles";
    }

    // Convert UTC to user local time
    public static DateTime ConvertToLocalTime(DateTime dateTime, string userTimezone = "America/Los_Angeles")
    {
        
        return ExpressTimeZone.UTCToRegionalTime(dateTime, userTimezone);
    }

    // Convert local time to UTC
    public static DateTime ConvertToUtc(DateTime dateTime, string userTimezone = "America/Los_Angeles")
    {
        
        return ExpressTimeZone.RegionalTimeToUTC(dateTime, userTimezone);
    }

    // Format date with timezone info
    public static string FormatLocalTime(DateTime dateTime, string userTimezone = "America/Los_Angeles")
    {
        var localTime = ConvertToLocalTime(dateTime, userTimezone);
        // Invariant culture keeps English month abbreviations and AM/PM markers whatever the
        // server locale.
        return localTime.ToString("MMM dd, yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
    }
}
