/*
 * Counts one workspace's Document-type documents by status and creation date for dashboard
 * periods, as part of the partial DashboardServices class that works through its _context. Both
 * methods follow the same steps. They load the single workspace with its Document-type documents
 * through a filtered Include, derive date windows from the current UTC date, and count matching
 * documents in memory. A missing workspace returns 0. GetPreviousCompletedCount counts Completed
 * documents in the period one step before the named one, while GetDeclinedCount counts Declined
 * documents in the named period itself; period names are matched case-insensitively, and unknown
 * names fall back to the current UTC day.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.Services.DashboardServices;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using System;
using System.Data;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Threading.Tasks;

namespace e_signature_dotnet.src.Services.DashboardServices
{
    public partial class DashboardServices : IDashboardServices
    {
        /// <summary>
        /// Each named period maps to the window just before it: "today" counts yesterday,
        /// "thisweek" counts the previous Monday-to-Sunday week, and "lastweek" counts the week
        /// before that. Only "custom" uses from and to as given. A null type throws on ToLower.
        /// </summary>
        async
        private Task<int> GetPreviousCompletedCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            // The Where inside Include limits the loaded collection to Document-type documents, so
            // the Count calls below see no other type. The counting then runs in memory over that
            // collection, not in SQL.
            var workspaces =
            await _context.Workspaces
                .Where(w => w.Id == workspaceId)
                .Include(w => w.Documents.Where(d => d.Type == DocumentType.Document))
                .FirstOrDefaultAsync();

            if (workspaces == null)
            {
                return 0;
            }

            int documents = 0;
            DateTime today = DateTime.UtcNow.Date;

            // Steps back to this week's Monday and then seven more days. On a Wednesday, (3+6)%7 =
            // 2, so the result is today minus 9 days, the Monday of the previous week; on a
            // Sunday, (0+6)%7 = 6, so it is today minus 13.
            DateTime startOfLastWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7) - 7);
            DateTime endOfLastWeek = startOfLastWeek.AddDays(6);

            // A run in month 3 gives the first day of month 2, and the next line gives that
            // month's last day, 28 or 29 as AddMonths decides.
            DateTime startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            DateTime endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);

            int quarter = DateTime.UtcNow.Month;

            // Integer division rounds the month down to its quarter's first month. Month 8 gives
            // (7/3*3)+1 = 7, so startOfLastQuarter starts in month 4 and endOfLastQuarter is the
            // last day of month 6. In month 2, AddMonths(-3) crosses into month 10 of the previous
            // year.
            DateTime startOfQuarter = new DateTime(DateTime.UtcNow.Year, ((quarter - 1) / 3 * 3) + 1, 1);
            DateTime startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, ((quarter - 1) / 3 * 3) + 1, 1).AddMonths(-3);
            DateTime endOfLastQuarter = startOfQuarter.AddDays(-1);

            DateTime startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            DateTime endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);

            switch (type.ToLower())
            {
                case "today":
                    // "today" is compared with the calendar day before the current UTC day, and
                    // "yesterday" below with the day before that.
                    documents = workspaces.Documents.Count(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date == DateTime.UtcNow.AddDays(-1).Date);
                    break;
                case "yesterday":
                    documents = workspaces.Documents.Count(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date == DateTime.UtcNow.AddDays(-2).Date);
                    break;
                case "thisweek":
                    documents = workspaces.Documents.Count(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfLastWeek && d.CreatedAt.Date <= endOfLastWeek);
                    break;
                case "lastweek":
                    // Moves both bounds of last week back seven days, giving the Monday-to-Sunday
                    // week two weeks ago.
                    documents = workspaces.Documents.Count(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfLastWeek.AddDays(-7) && d.CreatedAt.Date <= endOfLastWeek.AddDays(-7));
                    break;
                case "thismonth":
                    documents = workspaces.Documents.Count(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfLastMonth && d.CreatedAt.Date <= endOfLastMonth);
                    break;
                case "lastmonth":
                    // This is the month before last: when startOfLastMonth is the first of month
                    // 2, the window covers all of month 1.
                    documents = workspaces.Documents.Count(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfLastMonth.AddMonths(-1) && d.CreatedAt.Date <= startOfLastMonth.AddDays(-1));
                    break;
                case "thisquarter":
                    documents = workspaces.Documents.Count(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfLastQuarter && d.CreatedAt.Date <= endOfLastQuarter);
                    break;
                case "lastquarter":
                    // This is the quarter before last, ending the day before startOfLastQuarter.
                    documents = workspaces.Documents.Count(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfLastQuarter.AddMonths(-3) && d.CreatedAt.Date <= startOfLastQuarter.AddDays(-1));
                    break;
                case "thisyear":
                    documents = workspaces.Documents.Count(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfLastYear && d.CreatedAt.Date <= endOfLastYear);
                    break;
                case "lastyear":
                    // AddYears(-1) on both bounds gives the whole calendar year two years back.
                    documents = workspaces.Documents.Count(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfLastYear.AddYears(-1) && d.CreatedAt.Date <= endOfLastYear.AddYears(-1));
                    break;
                case "custom":
                    // from and to are nullable, so a null bound makes the lifted comparison false
                    // and the count 0. Because CreatedAt.Date is midnight, a to carrying a time of
                    // day still includes its whole day.
                    documents = workspaces.Documents.Count(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= from && d.CreatedAt.Date <= to);
                    break;
                default:
                    // Unlike the named cases, the fallback counts the current UTC day itself
                    // rather than an earlier one.
                    documents = workspaces.Documents.Count(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date == DateTime.UtcNow.Date);
                    break;
            }
            return documents;
        }

        /// <summary>
        /// Counts Declined documents in the named period itself. Each "this" period runs from its
        /// first day through today, so documents dated after today fall outside it, and each "last"
        /// period covers the whole previous week, month, quarter or year. A missing workspace
        /// returns 0.
        /// </summary>
        private async Task<int> GetDeclinedCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            var workspace =
            await _context.Workspaces
                .Where(w => w.Id == workspaceId)
                .Include(w => w.Documents.Where(d => d.Type == DocumentType.Document))
                .FirstOrDefaultAsync();

            if (workspace == null)
            {
                return 0;
            }

            int declined = 0;
            DateTime today = DateTime.UtcNow.Date;
            // Days back to Monday, Sunday counting as the week's last day. For a Wednesday (3)
            // that is today minus 2 days.
            DateTime startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            // The previous week runs Monday through Sunday, seven days before startOfWeek and six
            // days long.
            DateTime startOfLastWeek = startOfWeek.AddDays(-7);
            DateTime endOfLastWeek = startOfLastWeek.AddDays(6);

            // Together with today, this bounds "thismonth" from the first of the current month up
            // to the current day.
            DateTime startOfMonth = new DateTime(today.Year, today.Month, 1);
            DateTime startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            DateTime endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);

            int quarter = DateTime.UtcNow.Month;

            // Uses the same rounding as above: month 8 starts the quarter in month 7 and makes
            // last quarter months 4 through 6.
            DateTime startOfQuarter = new DateTime(DateTime.UtcNow.Year, ((quarter - 1) / 3 * 3) + 1, 1);
            DateTime startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, ((quarter - 1) / 3 * 3) + 1, 1).AddMonths(-3);
            DateTime endOfLastQuarter = startOfQuarter.AddDays(-1);

            DateTime startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);
            DateTime startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            DateTime endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);

            switch (type.ToLower())
            {
                case "today":
                    declined = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date == DateTime.UtcNow.Date);
                    break;
                case "yesterday":
                    declined = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date == DateTime.UtcNow.AddDays(-1).Date);
                    break;
                case "thisweek":
                    declined = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date >= startOfWeek && d.CreatedAt.Date <= today);
                    break;
                case "lastweek":
                    declined = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date >= startOfLastWeek && d.CreatedAt.Date <= endOfLastWeek);
                    break;
                case "thismonth":
                    declined = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date >= startOfMonth && d.CreatedAt.Date <= today);
                    break;
                case "lastmonth":
                    declined = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date >= startOfLastMonth && d.CreatedAt.Date <= endOfLastMonth);
                    break;
                case "thisquarter":
                    // The quarter window is open-ended up to today, so early in a quarter it
                    // covers only a few days.
                    declined = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date >= startOfQuarter && d.CreatedAt.Date <= today);
                    break;
                case "lastquarter":
                    declined = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date >= startOfLastQuarter && d.CreatedAt.Date <= endOfLastQuarter);
                    break;
                case "thisyear":
                    declined = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date >= startOfYear && d.CreatedAt.Date <= today);
                    break;
                case "lastyear":
                    declined = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date >= startOfLastYear && d.CreatedAt.Date <= endOfLastYear);
                    break;
                case "custom":
                    // A null from or to makes every comparison false, so "custom" then counts 0.
                    declined = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date >= from && d.CreatedAt.Date <= to);
                    break;
                default:
                    // Unknown period names count the current UTC day, the same window as "today".
                    declined = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date == DateTime.UtcNow.Date);
                    break;
            }
            return declined;
        }
    }
}
