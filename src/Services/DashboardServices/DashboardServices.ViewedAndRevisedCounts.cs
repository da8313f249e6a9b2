/*
 * Counts a workspace's documents of type Document by status over a named time period, for
 * dashboard figures. Both methods load the workspace with only its Document-type documents and
 * derive week, month, quarter and year boundaries from the current UTC date. They then pick a date
 * range by the lowercased period name and count matching documents in memory. GetRevisedCount
 * counts RevisionRequest documents inside the named period itself, while GetPreviousViewedCount
 * counts Viewed documents in the period one step earlier. Both return 0 when no workspace matches
 * the id.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Models;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Services.DashboardServices;

namespace e_signature_dotnet.src.Services.DashboardServices
{
    public partial class DashboardServices : IDashboardServices
    {
        /// <summary>
        /// Returns the number of Viewed documents in the period before the named one. For example,
        /// "today" counts yesterday, "thisweek" counts last Monday to Sunday, and "lastweek" counts
        /// the week before that; months, quarters and years shift the same way. The "custom" and
        /// default cases are not shifted: they use the given range or today.
        /// </summary>
        private async Task<int> GetPreviousViewedCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            // The filtered Include loads only documents whose Type is Document, so every Count
            // below sees no other type. Counting then runs over this loaded collection, not in the
            // database.
            var workspace = await _context.Workspaces
                .Include(w => w.Documents.Where(d => d.Type == DocumentType.Document))  // Make sure to include necessary related data
                .FirstOrDefaultAsync(w => w.Id == workspaceId);

            // An unknown workspace id yields 0 rather than an error, so callers cannot tell it
            // apart from an empty period.
            if (workspace == null)
            {
                return 0;
            }

            int countViewed = 0;
            DateTime today = DateTime.UtcNow.Date;
            // This gives the number of days since Monday: Sunday gives (0+6)%7 = 6, Monday gives 0
            // and Wednesday gives 2. So startOfWeek is the Monday on or before today.
            DateTime startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            DateTime startOfLastWeek = startOfWeek.AddDays(-7); // last Monday
            // This bound is a midnight date, but the comparisons use CreatedAt.Date, so documents
            // from the whole Sunday still count.
            DateTime endOfLastWeek = startOfLastWeek.AddDays(6); // last Sunday

            DateTime startOfMonth = new DateTime(today.Year, today.Month, 1);
            // AddMonths rolls the year back, so in January this is December 1 of the previous
            // year.
            DateTime startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            // One month forward minus one day gives that month's last day whatever its length,
            // such as February 28 or 29.
            DateTime endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);

            int month = DateTime.UtcNow.Month;
            // Integer division maps a month to its quarter's first month: May (5) gives (4/3)*3+1
            // = 4, April, and February gives 1, January.
            DateTime startOfQuarter = new DateTime(DateTime.UtcNow.Year, ((month - 1) / 3) * 3 + 1, 1);
            // AddMonths(-3) crosses the year when needed: in February this gives October 1 of the
            // previous year, and the end bound below then falls on December 31.
            DateTime startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, ((month - 1) / 3) * 3 + 1, 1).AddMonths(-3);
            DateTime endOfLastQuarter = startOfLastQuarter.AddMonths(3).AddDays(-1);

            DateTime startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);
            DateTime startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            DateTime endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);

            // A null type throws here. Matching ignores case because of the lowercasing, and any
            // name not listed falls to the default branch.
            switch (type.ToLower())
            {
                case "today":
                    countViewed = workspace.Documents.Count(d => d.Status == DocumentStatus.Viewed && d.CreatedAt.Date == DateTime.UtcNow.AddDays(-1).Date);
                    break;
                case "yesterday":
                    countViewed = workspace.Documents.Count(d => d.Status == DocumentStatus.Viewed && d.CreatedAt.Date == DateTime.UtcNow.AddDays(-2).Date);
                    break;
                case "thisweek":
                    countViewed = workspace.Documents.Count(d => d.Status == DocumentStatus.Viewed && (d.CreatedAt.Date >= startOfLastWeek && d.CreatedAt.Date <= endOfLastWeek));
                    break;
                case "lastweek":
                    // Last week's bounds move back seven days, which covers Monday to Sunday two
                    // weeks ago.
                    countViewed = workspace.Documents.Count(d => d.Status == DocumentStatus.Viewed && (d.CreatedAt.Date >= startOfLastWeek.AddDays(-7) && d.CreatedAt.Date <= endOfLastWeek.AddDays(-7)));
                    break;
                case "thismonth":
                    countViewed = workspace.Documents.Count(d => d.Status == DocumentStatus.Viewed && (d.CreatedAt.Date >= startOfLastMonth && d.CreatedAt.Date <= endOfLastMonth));
                    break;
                case "lastmonth":
                    // This covers the month before last: from one month before startOfLastMonth up
                    // to the day before it.
                    countViewed = workspace.Documents.Count(d => d.Status == DocumentStatus.Viewed && (d.CreatedAt.Date >= startOfLastMonth.AddMonths(-1) && d.CreatedAt.Date <= startOfLastMonth.AddDays(-1)));
                    break;
                case "thisquarter":
                    countViewed = workspace.Documents.Count(d => d.Status == DocumentStatus.Viewed && (d.CreatedAt.Date >= startOfLastQuarter && d.CreatedAt.Date <= endOfLastQuarter));
                    break;
                case "lastquarter":
                    // This covers the quarter before last: three months before startOfLastQuarter
                    // up to the day before it.
                    countViewed = workspace.Documents.Count(d => d.Status == DocumentStatus.Viewed && (d.CreatedAt.Date >= startOfLastQuarter.AddMonths(-3) && d.CreatedAt.Date <= startOfLastQuarter.AddDays(-1)));
                    break;
                case "thisyear":
                    countViewed = workspace.Documents.Count(d => d.Status == DocumentStatus.Viewed && (d.CreatedAt.Date >= startOfLastYear && d.CreatedAt.Date <= endOfLastYear));
                    break;
                case "lastyear":
                    // This covers the whole calendar year two years back.
                    countViewed = workspace.Documents.Count(d => d.Status == DocumentStatus.Viewed && (d.CreatedAt.Date >= startOfLastYear.AddYears(-1) && d.CreatedAt.Date <= endOfLastYear.AddYears(-1)));
                    break;
                case "custom":   // Custom logic assumes valid from and to parameters
                    // If from or to is null, the lifted comparison is false for every document, so
                    // the count is 0. Both bounds are inclusive and compare against the date part
                    // only.
                    countViewed = workspace.Documents.Count(d => d.Status == DocumentStatus.Viewed && (d.CreatedAt.Date >= from && d.CreatedAt.Date <= to));
                    break;
                default:   // Default scenario: the current day
                    countViewed = workspace.Documents.Count(d => d.Status == DocumentStatus.Viewed && d.CreatedAt.Date == DateTime.UtcNow.Date);
                    break;
            }

            return countViewed;
        }  
        
        /// <summary>
        /// Returns the number of RevisionRequest documents inside the named period itself. The
        /// "this" periods run from their start through today inclusive, and the "last" periods
        /// cover the full previous week, month, quarter or year.
        /// </summary>
        private async Task<int> GetRevisedCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            // This is the same filtered load as the viewed count, so both figures come from the
            // same set of Document-type documents.
            var workspace = await _context.Workspaces
                .Include(w => w.Documents.Where(d => d.Type == DocumentType.Document))  // Make sure to include necessary related data
                .FirstOrDefaultAsync(w => w.Id == workspaceId);

            if (workspace == null)
            {
                return 0;
            }
            
            int countRevised = 0;
            DateTime today = DateTime.UtcNow.Date;
            DateTime startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            DateTime startOfLastWeek = startOfWeek.AddDays(-7); // last Monday
            DateTime endOfLastWeek = startOfLastWeek.AddDays(6); // last Sunday

            DateTime startOfMonth = new DateTime(today.Year, today.Month, 1);
            DateTime startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            DateTime endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);

            int month = DateTime.UtcNow.Month;
            DateTime startOfQuarter = new DateTime(DateTime.UtcNow.Year, ((month - 1) / 3) * 3 + 1, 1);
            DateTime startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, ((month - 1) / 3) * 3 + 1, 1).AddMonths(-3);
            DateTime endOfLastQuarter = startOfLastQuarter.AddMonths(3).AddDays(-1);

            DateTime startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);
            DateTime startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            DateTime endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);

            switch (type.ToLower())
            {
                case "today":
                    countRevised = workspace.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date == DateTime.UtcNow.Date);
                    break;
                case "yesterday":
                    countRevised = workspace.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date == DateTime.UtcNow.AddDays(-1).Date);
                    break;
                case "thisweek":
                    // This runs from Monday of this week through today; on a Monday it covers only
                    // today.
                    countRevised = workspace.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest && (d.CreatedAt.Date >= startOfWeek && d.CreatedAt.Date <= today));
                    break;
                case "lastweek":
                    countRevised = workspace.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest && (d.CreatedAt.Date >= startOfLastWeek && d.CreatedAt.Date <= endOfLastWeek));
                    break;
                case "thismonth":
                    // This runs from the first of the current month through today.
                    countRevised = workspace.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest && (d.CreatedAt.Date >= startOfMonth && d.CreatedAt.Date <= today));
                    break;
                case "lastmonth":
                    countRevised = workspace.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest && (d.CreatedAt.Date >= startOfLastMonth && d.CreatedAt.Date <= endOfLastMonth));
                    break;
                case "thisquarter":
                    // This runs from the first day of the current quarter through today; in May
                    // that is April 1 onward.
                    countRevised = workspace.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest && (d.CreatedAt.Date >= startOfQuarter && d.CreatedAt.Date <= today));
                    break;
                case "lastquarter":
                    countRevised = workspace.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest && (d.CreatedAt.Date >= startOfLastQuarter && d.CreatedAt.Date <= endOfLastQuarter));
                    break;
                case "thisyear":
                    countRevised = workspace.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest && (d.CreatedAt.Date >= startOfYear && d.CreatedAt.Date <= today));
                    break;
                case "lastyear":
                    countRevised = workspace.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest && (d.CreatedAt.Date >= startOfLastYear && d.CreatedAt.Date <= endOfLastYear));
                    break;
                case "custom":   // Custom logic assumes valid from and to parameters
                    // This uses the same inclusive, date-only range as the viewed count's custom
                    // case, and a null bound gives 0.
                    countRevised = workspace.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest && (d.CreatedAt.Date >= from && d.CreatedAt.Date <= to));
                    break;
                default:   // Default scenario: the current day
                    // Unrecognised period names count today's revision requests, which matches the
                    // "today" case.
                    countRevised = workspace.Documents.Count(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date == DateTime.UtcNow.Date);
                    break;
            }

            return countRevised;
        }
    }
}
