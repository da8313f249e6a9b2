/*
 * Declares timezone and regional-format helpers for looking up a user's timezone, converting
 * between UTC and local time, formatting times, and reading date and time format settings.
 */
using e_signature_dotnet.Configurations.DataAccess;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.Utils;

public interface ITimezoneHelper
{
    /// <summary>
    /// Unlike the parameterless overload, this one takes a user, an optional organization id and
    /// the caller's DatabaseContext.
    /// </summary>
    Task<string> GetTimezone(int userId, int? orgId, DatabaseContext dbContext);
    /// <summary>
    /// Omitting the timezone makes the conversions use the IANA zone "America/Los_Angeles".
    /// </summary>
    DateTime ConvertToLocalTime(DateTime dateTime, string userTimezone = "America/Los_Angeles");
    DateTime ConvertToUtc(DateTime dateTime, string userTimezone = "America/Los_Angeles");
    string FormatLocalTime(DateTime dateTime, string userTimezone = "America/Los_Angeles");
    string GetTimezone();
    string GetDateFormat();
    string GetTimeFormat();
    DateTime GetUserRegionalNow();
    DateTime ConvertStringToUtcNow(string timeString, string userTimezone = "America/Los_Angeles");
    string ConvertToDotNetDateFormat(string userDateFormat);
}
