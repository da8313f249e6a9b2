using System;
using System.Threading.Tasks;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.Utils.TokenClaims;
using ExpressTimezone;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.Utils
{
    /// <summary>
    /// Every timezone fallback here is America/Los_Angeles. The date and time format fallbacks
    /// match the values JwtToken.GenerateClaims writes into token claims.
    /// </summary>
    public class TimezoneHelperService : ITimezoneHelper
    {
        private readonly IJwtToken _jwtToken;
        
        public TimezoneHelperService(IJwtToken jwtToken)
        {
            _jwtToken = jwtToken;
        }

        public async Task<string> GetTimezone(int userId, int? orgId, DatabaseContext dbContext)
        {
            // Matches on both organization id and owner. A null orgId, or an organization owned by
            // someone else, falls back to the default zone.
            Organization? organization = await dbContext.Organizations
                    .Where(u => u.Id == orgId && u.UserId == userId)
                    .FirstOrDefaultAsync();
            return organization != null ? organization.TimeZone : "America/Los_Angeles";
        }

        /// <summary>
        /// Convert UTC time to user's local time
        /// </summary>
        /// <param name="dateTime">UTC DateTime</param>
        /// <param name="userTimezone">User's timezone</param>
        /// <returns>Converted DateTime</returns>
        public DateTime ConvertToLocalTime(DateTime dateTime, string? userTimezone = "America/Los_Angeles")
        {
            return ExpressTimeZone.UTCToRegionalTime(dateTime, userTimezone);
        }

        /// <summary>
        /// Convert local time to UTC
        /// </summary>
        /// <param name="dateTime">Local DateTime</param>
        /// <param name="userTimezone">User's timezone</param>
        /// <returns>UTC DateTime</returns>
        public DateTime ConvertToUtc(DateTime dateTime, string? userTimezone = "America/Los_Angeles")
        {
            return ExpressTimeZone.RegionalTimeToUTC(dateTime, userTimezone);
        }

        /// <summary>
        /// Format date time to user timezone
        /// </summary>
        /// <param name="dateTime">UTC DateTime</param>
        /// <param name="userTimezone">User's timezone</param>
        /// <returns>Formatted string in user's local time</returns>
        public string FormatLocalTime(DateTime dateTime, string? userTimezone = "America/Los_Angeles")
        {
            DateTime localTime = ConvertToLocalTime(dateTime, userTimezone);
            // Uses a fixed invariant pattern that ignores the user's DateFormat and TimeFormat
            // claims. A local 15:07:09 prints as 3:07:09 PM.
            return localTime.ToString("MMM dd, yyyy h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Get User Timezone from token
        /// </summary>
        /// <returns>Timezone</returns>
        public string GetTimezone()
        {
            return _jwtToken.ExtractTimezone() ?? "America/Los_Angeles"; 
        }

        /// <summary>
        /// Get User Date Format from token
        /// </summary>
        /// <returns>Date Format</returns>
        public string GetDateFormat()
        {
            // Returns user-style tokens such as DD and YYYY, not .NET ones. Pass the result
            // through ConvertToDotNetDateFormat before using it as a format string.
            return _jwtToken.ExtractDateFormat() ?? "MMM DD, YYYY"; 
        }

        /// <summary>
        /// Get User Time Format from token
        /// </summary>
        /// <returns>Time Format</returns>
        public string GetTimeFormat()
        {
            return _jwtToken.ExtractTimeFormat() ?? "h:mm tt"; 
        }

        /// <summary>
        /// Get User regional now
        /// </summary>
        /// <returns>Regional Time</returns>
        public DateTime GetUserRegionalNow()
        {
            string timezone = GetTimezone() ?? "America/Los_Angeles";
            
            return ConvertToLocalTime(DateTime.UtcNow, timezone);
        }

        /// <summary>
        /// Convert Current Local Time plus given time into UTC Time
        /// </summary>
        /// <param name="timeString"></param>
        /// <param name="userTimezone"></param>
        /// <returns></returns>
        /// <exception cref="FormatException"></exception>
        public DateTime ConvertStringToUtcNow(string timeString, string? userTimezone = "America/Los_Angeles")
        {
            // The date part comes from the user's local date in userTimezone.
            DateTime currentLocalTime = ConvertToLocalTime(DateTime.UtcNow, userTimezone);

            string currentDateStr = currentLocalTime.Date.ToString("yyyy-MM-dd");
            string fullDateTimeStr = $"{currentDateStr} {timeString}";

            var invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
            // Only 24-hour "HH:mm" is accepted. "14:30" parses, while "2:30 PM" or "14:30:00" fall
            // through to the FormatException.
            if (DateTime.TryParseExact(fullDateTimeStr, "yyyy-MM-dd HH:mm", invariantCulture, 
                System.Globalization.DateTimeStyles.None, out DateTime parsedTime))
            {
                // Throws TimeZoneNotFoundException for an id the system does not know.
                TimeZoneInfo userTimezoneObj = TimeZoneInfo.FindSystemTimeZoneById(userTimezone);

                // parsedTime has Kind Unspecified, which ConvertTimeToUtc reads as a time in
                // userTimezoneObj.
                DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(parsedTime, userTimezoneObj);
                
                return utcTime.ToUniversalTime();
            }

            throw new FormatException("Invalid time string format");
        }

        /// <summary>
        /// Convert User Date Format to .NET Date Format
        /// </summary>
        /// <param name="userDateFormat"></param>
        /// <returns></returns>
        public string ConvertToDotNetDateFormat(string userDateFormat)
        {
            if (string.IsNullOrEmpty(userDateFormat))
                return "MMM dd, yyyy"; // Default fallback
    
            // Convert uppercase tokens to their .NET equivalents
            var normalized = userDateFormat
                .Replace("YYYY", "yyyy")
                .Replace("YY", "yy")
                .Replace("DD", "dd")
                .Replace("Month", "MMMM")
                .Replace("Mon", "MMM");

            return normalized;
        }

    }
}
