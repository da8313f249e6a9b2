/*
 * Counts a workspace's documents whose status is Sent or Viewed and whose creation date falls
 * inside a date window chosen by name. Each method first loads the workspace with only its
 * Document-type documents. It then builds calendar boundaries from the current UTC date, picks a
 * window by the lowercased type string, and counts the matching documents in memory.
 * GetPreviousSentCount moves each named window back one period, so "today" counts yesterday and
 * "thisweek" counts last week. GetViewedCount counts the named window itself. Both use the shared
 * _context and return 0 when no workspace has the given id.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Controllers;
using e_signature_dotnet.Models;
using e_signature_dotnet.Services.DashboardServices;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace e_signature_dotnet.src.Services.DashboardServices
{

    public partial class DashboardServices : IDashboardServices
    {

        /// <summary>
        /// Returns the Sent count for the period just before the one named by type; "custom" and
        /// unknown types are not shifted. type must be non-null because ToLower is called on it.
        /// </summary>
        private async Task<int> GetPreviousSentCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            // The filtered Include loads only documents of type Document, so every count below
            // sees only those and runs over the loaded collection, not as a database query.
            var workspace = await _context.Workspaces
                .Where(w => w.Id == workspaceId)
                .Include(w => w.Documents.Where(d => d.Type == DocumentType.Document))
                .FirstOrDefaultAsync();

            // A missing workspace yields 0 rather than an exception.
            if (workspace == null) return 0;

            int count = 0;

            var today = DateTime.UtcNow.Date;
            // This gives the number of days since Monday: Wednesday gives (3+6)%7 = 2, so it steps
            // back two days, and Sunday gives (0+6)%7 = 6, reaching the Monday before it.
            var startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7)); // Monday
            var startOfLastWeek = startOfWeek.AddDays(-7); // Last Monday
            var endOfLastWeek = startOfLastWeek.AddDays(6); // Last Sunday
            var startOfMonth = new DateTime(today.Year, today.Month, 1);
            // Every boundary is at midnight, and the ranges below compare CreatedAt.Date, so the
            // whole end day is included.
            var startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            var endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);
            // Quarter start month: for August, (8-1)/3 = 2, and 2*3+1 = 7, which gives July 1.
            var startOfQuarter = new DateTime(DateTime.UtcNow.Year, ((DateTime.UtcNow.Month - 1) / 3) * 3 + 1, 1);
            // AddMonths(-3) crosses the year when needed. In January this gives October 1 of the
            // previous year, and endOfLastQuarter becomes December 31.
            var startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, ((DateTime.UtcNow.Month - 1) / 3) * 3 + 1, 1).AddMonths(-3);
            var endOfLastQuarter = startOfLastQuarter.AddMonths(3).AddDays(-1);
            var startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);
            var startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            var endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);

            switch (type.ToLower())
            {
                // "today" counts Sent documents created yesterday.
                case "today":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Sent &&
                        d.CreatedAt.Date == DateTime.UtcNow.AddDays(-1).Date
                    ).Count();

                    break;
                // "yesterday" counts documents created two days before the current UTC date.
                case "yesterday":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Sent &&
                        d.CreatedAt.Date == DateTime.UtcNow.AddDays(-2).Date
                    ).Count();
                    break;
                // "thisweek" counts the previous Monday-to-Sunday week; "lastweek" moves both ends
                // back seven days to the week before that.
                case "thisweek":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Sent &&
                        d.CreatedAt.Date >= startOfLastWeek &&
                        d.CreatedAt.Date <= endOfLastWeek
                    ).Count();
                    break;
                case "lastweek":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Sent &&
                        d.CreatedAt.Date >= startOfLastWeek.AddDays(-7) &&
                        d.CreatedAt.Date <= endOfLastWeek.AddDays(-7)
                    ).Count();
                    break;
                // Previous calendar month: endOfLastMonth is the day before the first of the
                // current month, so no month-length table is needed.
                case "thismonth":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Sent &&
                        d.CreatedAt.Date >= startOfLastMonth &&
                        d.CreatedAt.Date <= endOfLastMonth
                    ).Count();
                    break;
                // Month before last, from its first day to the day before startOfLastMonth.
                case "lastmonth":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Sent &&
                        d.CreatedAt.Date >= startOfLastMonth.AddMonths(-1) &&
                        d.CreatedAt.Date <= startOfLastMonth.AddDays(-1)
                    ).Count();
                    break;
                // Previous quarter here; "lastquarter" takes the quarter before it, ending the day
                // before startOfLastQuarter.
                case "thisquarter":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Sent &&
                        d.CreatedAt.Date >= startOfLastQuarter &&
                        d.CreatedAt.Date <= endOfLastQuarter
                    ).Count();
                    break;
                case "lastquarter":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Sent &&
                        d.CreatedAt.Date >= startOfLastQuarter.AddMonths(-3) &&
                        d.CreatedAt.Date <= startOfLastQuarter.AddDays(-1)
                    ).Count();
                    break;

                // Previous calendar year here; "lastyear" takes the year before that.
                case "thisyear":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Sent &&
                        d.CreatedAt.Date >= startOfLastYear &&
                        d.CreatedAt.Date <= endOfLastYear
                    ).Count();
                    break;
                case "lastyear":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Sent &&
                        d.CreatedAt.Date >= startOfLastYear.AddYears(-1) &&
                        d.CreatedAt.Date <= endOfLastYear.AddYears(-1)
                    ).Count();
                    break;
                // The custom range is not shifted, and both ends are inclusive by date. If from or
                // to is null, the lifted comparison is false for every document, so the count is
                // 0.
                case "custom":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Sent &&
                        d.CreatedAt.Date >= from &&
                        d.CreatedAt.Date <= to
                    ).Count();
                    break;
                // Unrecognized types count Sent documents created today, unshifted.
                default:
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Sent &&
                        d.CreatedAt.Date == DateTime.UtcNow.Date
                    ).Count();
                    break;
            }
            return count;
        }

        /// <summary>
        /// Returns the Viewed count for the period named by type itself. The "this" periods run
        /// from their start through today, and the "last" periods cover the full previous week,
        /// month, quarter or year.
        /// </summary>
        private async Task<int> GetViewedCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            var workspace = await _context.Workspaces
                .Where(w => w.Id == workspaceId)
                .Include(w => w.Documents.Where(d => d.Type == DocumentType.Document))
                .FirstOrDefaultAsync();

            if (workspace == null) return 0;

            int count = 0;

            // Boundaries are computed the same way as in GetPreviousSentCount, so both methods
            // agree on where weeks, months, quarters and years begin.
            var today = DateTime.UtcNow.Date;
            var startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7)); // Monday
            var startOfLastWeek = startOfWeek.AddDays(-7); // Last Monday
            var endOfLastWeek = startOfLastWeek.AddDays(6); // Last Sunday
            var startOfMonth = new DateTime(today.Year, today.Month, 1);
            var startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            var endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);
            var startOfQuarter = new DateTime(DateTime.UtcNow.Year, ((DateTime.UtcNow.Month - 1) / 3) * 3 + 1, 1);
            var startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, ((DateTime.UtcNow.Month - 1) / 3) * 3 + 1, 1).AddMonths(-3);
            var endOfLastQuarter = startOfLastQuarter.AddMonths(3).AddDays(-1);
            var startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);
            var startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            var endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);

            switch (type.ToLower())
            {
                case "today":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Viewed &&
                        d.CreatedAt.Date == DateTime.UtcNow.Date
                    ).Count();

                    break;
                case "yesterday":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Viewed &&
                        d.CreatedAt.Date == DateTime.UtcNow.AddDays(-1).Date
                    ).Count();
                    break;
                // From Monday of the current week through today, so on a Monday only that day
                // counts.
                case "thisweek":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Viewed &&
                        d.CreatedAt.Date >= startOfWeek &&
                        d.CreatedAt.Date <= today
                    ).Count();
                    break;
                case "lastweek":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Viewed &&
                        d.CreatedAt.Date >= startOfLastWeek &&
                        d.CreatedAt.Date <= endOfLastWeek
                    ).Count();
                    break;
                case "thismonth":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Viewed &&
                        d.CreatedAt.Date >= startOfMonth &&
                        d.CreatedAt.Date <= today
                    ).Count();
                    break;
                // Full previous month: on 15 March this runs from 1 February to the last day of
                // February.
                case "lastmonth":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Viewed &&
                        d.CreatedAt.Date >= startOfLastMonth &&
                        d.CreatedAt.Date <= endOfLastMonth
                    ).Count();
                    break;
                // From the first day of the current quarter through today: in August, July 1 to
                // today.
                case "thisquarter":
                    count= workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Viewed &&
                        d.CreatedAt.Date >= startOfQuarter &&
                        d.CreatedAt.Date <= today
                    ).Count();
                    break;
                // Full previous quarter; in January this spans October 1 to December 31 of the
                // prior year.
                case "lastquarter":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Viewed &&
                        d.CreatedAt.Date >= startOfLastQuarter &&
                        d.CreatedAt.Date <= endOfLastQuarter
                    ).Count();
                    break;

                // From January 1 of the current year through today.
                case "thisyear":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Viewed &&
                        d.CreatedAt.Date >= startOfYear &&
                        d.CreatedAt.Date <= today
                    ).Count();
                    break;
                case "lastyear":
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Viewed &&
                        d.CreatedAt.Date >= startOfLastYear &&
                        d.CreatedAt.Date <= endOfLastYear
                    ).Count();
                    break;
                // As in GetPreviousSentCount, a null from or to makes every comparison false and
                // the count 0.
                case "custom":
                    count = workspace.Documents.Where(d =>

                        d.Status == DocumentStatus.Viewed &&
                        d.CreatedAt.Date >= from &&
                        d.CreatedAt.Date <= to

                    ).Count();
                    break;
                // Unrecognized types fall back to documents created today, the same result as
                // "today".
                default:
                    count = workspace.Documents.Where(d =>
                        d.Status == DocumentStatus.Viewed &&
                        d.CreatedAt.Date == DateTime.UtcNow.Date
                       ).Count();
                    break;
            }

            return count;
        }
    }
}
