using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.Utils.SessionReset;
using e_signature_dotnet.Utils;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.ServiceWorkers
{
    public partial class SessionTerminationBackgroundService
    {
        /// <summary>
        /// Timer callback. During the first minutes after local midnight (the timezone of the user's
        /// active organization) it moves the user's LastSessionResetDate to that midnight's UTC
        /// date, so tokens issued before it stop matching and the user must sign in again. Users who
        /// never signed in (no date) are left alone. A run still going makes the next tick skip.
        /// </summary>
        private async void TerminateSessionsAtMidnight(object? state)
        {
            if (_isProcessing)
            {
                return;
            }

            _isProcessing = true;
            try
            {
                using var scope = _serviceScopeFactory.CreateScope();
                var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
                var timezoneHelper = scope.ServiceProvider.GetRequiredService<ITimezoneHelper>();
                var utcNow = DateTime.UtcNow;

                var users = await context.Users
                    .Where(u => u.LastSessionResetDate != null)
                    .Select(u => new
                    {
                        User = u,
                        TimeZone = context.Organizations.Where(o => o.Id == u.ActiveOrganizationId).Select(o => o.TimeZone).FirstOrDefault()
                    })
                    .ToListAsync();

                var resetCount = 0;
                foreach (var item in users)
                {
                    var resetDate = SessionResetCalculator.GetResetUtcDateIfInMidnightWindow(utcNow, item.TimeZone, timezoneHelper);
                    if (resetDate.HasValue && item.User.LastSessionResetDate != resetDate)
                    {
                        item.User.LastSessionResetDate = resetDate;
                        resetCount++;
                    }
                }

                if (resetCount > 0)
                {
                    await context.SaveChangesAsync();
                    _logger.LogInformation("Session reset at local midnight for {Count} user(s).", resetCount);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Session reset at midnight failed.");
            }
            finally
            {
                _isProcessing = false;
            }
        }
    }
}
