/*
 * Counts a workspace's documents of type Document that fall in a named reporting period, split by
 * status. GetPreviousDeclinedCount counts Declined documents in the period one step before the
 * named one, so "thisweek" yields last week's figure. GetVoidedCount counts Cancelled documents in
 * the named period itself. Both load the workspace through the class's _context with a filtered
 * Include and work out UTC calendar bounds. They then pick one range by the lowercased type string
 * and count in memory over the loaded collection.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.Services.DashboardServices;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.DashboardServices
{
    public partial class DashboardServices : IDashboardServices
    {
        /// <summary>
        /// Returns 0 when no workspace has this id. type must not be null, because it is lowercased
        /// before matching.
        /// </summary>
        private async Task<int> GetPreviousDeclinedCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            // The filtered Include loads only documents whose Type is Document, so every Count
            // below works on that subset in memory rather than in the database.
            var workspace = await _context.Workspaces
                          .Where(w => w.Id == workspaceId)
                          .Include(w => w.Documents.Where(d => d.Type == DocumentType.Document))
                          .FirstOrDefaultAsync();
            if (workspace == null)
            {
                return 0;
            }
            int documentCount = 0;

            // Each range compares CreatedAt.Date with these midnight UTC bounds, inclusive at both
            // ends, so a document created at any time on the end day is counted.
            var today = DateTime.UtcNow.Date;
            // Monday of the week before this one. On Sunday the 19th, DayOfWeek is 0 and (0 + 6) %
            // 7 is 6, so the current Monday is the 13th. This gives the 6th, and endOfLastWeek is
            // Sunday the 12th.
            var startOfLastWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7) - 7);
            var endOfLastWeek = startOfLastWeek.AddDays(6);

            // In March this is February 1, and the end is the day before March 1, so the length of
            // February is handled. In January AddMonths rolls back to December 1 of the previous
            // year.
            var startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            var endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);

            var quaterMonth = DateTime.UtcNow.Month;
            // Integer division maps each month to its quarter's first month: May gives (5 - 1) / 3
            // * 3 + 1 = 4, April 1.
            var startOfQuarter = new DateTime(DateTime.UtcNow.Year, (quaterMonth - 1) / 3 * 3 + 1, 1);

            // Three months before the current quarter start: from May this is January 1, ending
            // March 31. From January to March it is October 1 of the previous year.
            var startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, (quaterMonth - 1) / 3 * 3 + 1, 1).AddMonths(-3);
            var endOfLastQuarter = startOfQuarter.AddDays(-1);

            var startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            var endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);
            switch (type.ToLower())
            {
                // Day cases are shifted back one day, so "today" counts declined documents created
                // yesterday and "yesterday" counts those from two days ago.
                case "today":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined &&
                                                d.CreatedAt.Date == DateTime.UtcNow.AddDays(-1).Date);
                    break;
                case "yesterday":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined &&
                                                d.CreatedAt.Date == DateTime.UtcNow.AddDays(-2).Date);
                    break;
                // "thisweek" uses the whole previous Monday-to-Sunday week, and "lastweek" below
                // moves both bounds back seven more days.
                case "thisweek":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined &&
                                                 d.CreatedAt.Date >= startOfLastWeek &&
                                                 d.CreatedAt.Date <= endOfLastWeek);
                    break;
                case "lastweek":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined &&
                                                 d.CreatedAt.Date >= startOfLastWeek.AddDays(-7) &&
                                                 d.CreatedAt.Date <= endOfLastWeek.AddDays(-7));
                    break;
                // "thismonth" counts the whole previous calendar month, not the month to date.
                case "thismonth":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined &&
                                                 d.CreatedAt.Date >= startOfLastMonth &&
                                                 d.CreatedAt.Date <= endOfLastMonth);
                    break;
                // In March this covers January 1 to January 31: from one month before
                // startOfLastMonth up to the day before it.
                case "lastmonth":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined &&
                                                 d.CreatedAt.Date >= startOfLastMonth.AddMonths(-1) &&
                                                 d.CreatedAt.Date <= startOfLastMonth.AddDays(-1));
                    break;
                // "thisquarter" counts the complete previous quarter.
                case "thisquarter":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined &&
                                                 d.CreatedAt.Date >= startOfLastQuarter &&
                                                 d.CreatedAt.Date <= endOfLastQuarter);
                    break;
                // In May this covers October 1 to December 31 of the previous year: the three
                // months ending the day before startOfLastQuarter.
                case "lastquarter":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined &&
                                                 d.CreatedAt.Date >= startOfLastQuarter.AddMonths(-3) &&
                                                 d.CreatedAt.Date <= startOfLastQuarter.AddDays(-1));
                    break;
                // "thisyear" counts the whole previous calendar year, and "lastyear" counts the
                // year before that.
                case "thisyear":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined &&
                                                 d.CreatedAt.Date >= startOfLastYear &&
                                                 d.CreatedAt.Date <= endOfLastYear);
                    break;
                case "lastyear":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined &&
                                                 d.CreatedAt.Date >= startOfLastYear.AddYears(-1) &&
                                                 d.CreatedAt.Date <= endOfLastYear.AddYears(-1));
                    break;
                // Custom bounds are used as given, with no shift. If from or to is null, the
                // lifted comparison is false for every document, so the count is 0.
                case "custom":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined &&
                                                                   d.CreatedAt.Date >= from &&
                                                                   d.CreatedAt.Date <= to);
                    break;
                // Any unrecognised type counts declined documents created today, with no shift
                // back a period.
                default:
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Declined && d.CreatedAt.Date == DateTime.UtcNow.Date);
                    break;
            }
            return documentCount;
        }
        /// <summary>
        /// Loads and filters the workspace the same way as GetPreviousDeclinedCount and likewise
        /// returns 0 for a missing workspace. It counts Cancelled documents in the named period
        /// rather than the one before.
        /// </summary>
        private async Task<int> GetVoidedCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            var workspace = await _context.Workspaces
                          .Where(w => w.Id == workspaceId)
                          .Include(w => w.Documents.Where(d => d.Type == DocumentType.Document))
                          .FirstOrDefaultAsync();
            if (workspace == null)
            {
                return 0;
            }

            int documentCount = 0;

            var today = DateTime.UtcNow.Date;
            // Monday of the current week: on Wednesday the 15th this is the 15th minus 2,
            // Monday the 13th.
            var startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            // Last week is the full Monday-to-Sunday week ending the day before startOfWeek.
            var startOfLastWeek = startOfWeek.AddDays(-7);
            var endOfLastWeek = startOfLastWeek.AddDays(6);

            // The current-period cases ("thisweek", "thismonth", "thisquarter", "thisyear") run
            // from their start date through today, so they count partial periods.
            var startOfMonth = new DateTime(today.Year, today.Month, 1);

            // In January this rolls back to December 1 of the previous year. The end is one day
            // before the next month's first day, so February's length is handled.
            var startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            var endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);

            var quaterMonth = DateTime.UtcNow.Month;
            // May gives (5 - 1) / 3 * 3 + 1 = 4, so the quarter starts April 1. The last quarter
            // then runs January 1 to March 31.
            var startOfQuarter = new DateTime(DateTime.UtcNow.Year, (quaterMonth - 1) / 3 * 3 + 1, 1);

            var startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, (quaterMonth - 1) / 3 * 3 + 1, 1).AddMonths(-3);
            var endOfLastQuarter = startOfQuarter.AddDays(-1);

            var startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);

            // Last year is the full calendar year, January 1 to December 31, independent of
            // today's date within the current year.
            var startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            var endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);
            // Names are matched after lowercasing, so "ThisWeek" and "thisweek" select the same
            // range.
            switch (type.ToLower())
            {
                // Day cases compare whole UTC dates, so the time of day at which a document was
                // created does not matter.
                case "today":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Cancelled &&
                                                    d.CreatedAt.Date == DateTime.UtcNow.Date);
                    break;
                case "yesterday":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Cancelled &&
                                                  d.CreatedAt.Date == DateTime.UtcNow.AddDays(-1).Date);
                    break;
                case "thisweek":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Cancelled &&
                                                 d.CreatedAt.Date >= startOfWeek &&
                                                 d.CreatedAt.Date <= today);
                    break;
                case "lastweek":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Cancelled &&
                                                 d.CreatedAt.Date >= startOfLastWeek &&
                                                 d.CreatedAt.Date <= endOfLastWeek);
                    break;
                case "thismonth":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Cancelled &&
                                                 d.CreatedAt.Date >= startOfMonth &&
                                                 d.CreatedAt.Date <= today);
                    break;
                case "lastmonth":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Cancelled &&
                                                 d.CreatedAt.Date >= startOfLastMonth &&
                                                 d.CreatedAt.Date <= endOfLastMonth);
                    break;
                case "thisquarter":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Cancelled &&
                                                 d.CreatedAt.Date >= startOfQuarter &&
                                                 d.CreatedAt.Date <= today);
                    break;
                case "lastquarter":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Cancelled &&
                                                 d.CreatedAt.Date >= startOfLastQuarter &&
                                                 d.CreatedAt.Date <= endOfLastQuarter);
                    break;
                case "thisyear":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Cancelled &&
                                                 d.CreatedAt.Date >= startOfYear &&
                                                 d.CreatedAt.Date <= today);
                    break;
                case "lastyear":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Cancelled &&
                                                 d.CreatedAt.Date >= startOfLastYear &&
                                                 d.CreatedAt.Date <= endOfLastYear);
                    break;
                // Bounds are compared with CreatedAt.Date, so they act as whole days only when
                // they carry no time of day. A from of 10:00 would exclude its own date. A null
                // bound gives a count of 0.
                case "custom":
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Cancelled &&
                                                                   d.CreatedAt.Date >= from &&
                                                                   d.CreatedAt.Date <= to);
                    break;
                // Unrecognised types fall back to today's cancelled count, the same result as
                // "today".
                default:
                    documentCount = workspace.Documents.Count(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date == DateTime.UtcNow.Date);
                    break;
            }
            return documentCount;
        }
    }
}
