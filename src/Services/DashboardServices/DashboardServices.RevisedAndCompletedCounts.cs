/*
 * Counts a workspace's documents whose current status is revision-requested or completed and whose
 * creation date falls in a named calendar period. Each method loads the workspace with only its
 * DocumentType.Document entries and works out Monday-based week, month, quarter and year
 * boundaries from the current UTC date. It then lowercases the period name and counts matching
 * documents in memory. The revised count looks one period back from the name it is given
 * ("thisweek" counts last week), while the completed count uses the named period itself. Both
 * methods return 0 when the workspace id matches nothing.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.Services.DashboardServices;
using e_signature_dotnet.src.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace e_signature_dotnet.src.Services.DashboardServices
{
    public partial class DashboardServices : IDashboardServices
    {
        /// <summary>
        /// Retrieves the count of revised documents for the period preceding the one given by the specified type.
        /// </summary>
        /// <param name="type">The type of count to retrieve (today, yesterday, thisweek, lastweek, etc.).</param>
        /// <param name="from">The start date for custom range retrieval.</param>
        /// <param name="to">The end date for custom range retrieval.</param>
        /// <param name="workspaceId">The ID of the workspace containing the documents.</param>
        /// <returns>The count of revised documents based on the specified type and parameters.</returns>
        private async Task<int> GetPreviousRevisedCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            // The filtered Include loads only plain documents into workspace.Documents, so every
            // count below is taken in memory over that collection and not in the database.
            var workspace = await _context.Workspaces
                .Where(w => w.Id == workspaceId)
                .Include(w => w.Documents.Where(d=> d.Type == DocumentType.Document))
                .FirstOrDefaultAsync();

            // A missing workspace gives 0 instead of an exception, so callers cannot tell an
            // unknown id from an empty period.
            if (workspace == null)
                return 0;

            int count = 0;

            // All boundaries are whole UTC days, and each filter compares CreatedAt.Date, so an
            // inclusive end date covers that entire day.
            var today = DateTime.UtcNow.Date;

            // Days since Monday: on Wednesday (DayOfWeek 3) this is (3+6)%7 = 2, giving Monday; on
            // Sunday (0) it is 6, so Sunday still belongs to the week that began the previous
            // Monday.
            var startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var startOfLastWeek = startOfWeek.AddDays(-7);
            // Six days after last week's Monday is its Sunday, so last week spans Monday to Sunday
            // inclusive.
            var endOfLastWeek = startOfLastWeek.AddDays(6);

            var startOfMonth = new DateTime(today.Year, today.Month, 1);
            var startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            // Adding a month to the first of last month and stepping back a day gives that month's
            // real last day, for example Feb 1 to Mar 1 to Feb 28 or 29.
            var endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);

            var qMonth = DateTime.UtcNow.Month;

            // Integer division maps the month to its quarter's first month: May (5) gives
            // (4/3)*3+1 = 4, so April 1.
            var startOfQuarter = new DateTime(DateTime.UtcNow.Year, (qMonth - 1) / 3 * 3 + 1, 1);
            // In May this gives January 1. In January the quarter start is Jan 1, so three months
            // earlier is October 1 of the previous year.
            var startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, (qMonth - 1) / 3 * 3 + 1, 1).AddMonths(-3);
            // The day before the current quarter starts ends last quarter, for example Mar 31 when
            // the quarter began Apr 1, or Dec 31 of the prior year in January.
            var endOfLastQuarter = new DateTime(DateTime.UtcNow.Year, (qMonth - 1) / 3 * 3 + 1, 1).AddDays(-1);

            var startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);
            var startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            var endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);

            // The name is matched case-insensitively, so "ThisWeek" and "thisweek" behave the
            // same; a null type throws here before any counting.
            switch (type.ToLower())
            {
                case "today":

                    // One day back: the figure preceding "today" is yesterday's count.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date == DateTime.UtcNow.Date.AddDays(-1))
                            .Count();
                    break;

                case "yesterday":

                    // Two days back, the day before yesterday.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date == DateTime.UtcNow.Date.AddDays(-2))
                            .Count();
                    break;

                case "thisweek":

                    // The week preceding the current one, Monday through Sunday.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date >= startOfLastWeek && d.CreatedAt.Date <= endOfLastWeek)
                            .Count();
                    break;

                case "lastweek":

                    // Shifting both ends of last week back seven days gives the Monday-to-Sunday
                    // week before it.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date >= startOfLastWeek.AddDays(-7) && d.CreatedAt.Date <= endOfLastWeek.AddDays(-7))
                            .Count();
                    break;

                case "thismonth":

                    // The whole of last month, for example Feb 1 through Feb 28 when today is in
                    // March.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date >= startOfLastMonth && d.CreatedAt.Date <= endOfLastMonth)
                            .Count();
                    break;

                // The calendar month before last month.
                case "lastmonth":

                    // When today is Mar 15, startOfLastMonth is Feb 1, so this range is Jan 1
                    // through Jan 31.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date >= startOfLastMonth.AddMonths(-1) && d.CreatedAt.Date <= startOfLastMonth.AddDays(-1))
                            .Count();
                    break;

                case "thisquarter":

                    // The full previous quarter, for example Jan 1 through Mar 31 when today is in
                    // May.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date >= startOfLastQuarter && d.CreatedAt.Date <= endOfLastQuarter)
                            .Count();
                    break;

                // The quarter before last quarter.
                case "lastquarter":

                    // When today is in May, last quarter begins Jan 1, so this range is Oct 1
                    // through Dec 31 of the prior year.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date >= startOfLastQuarter.AddMonths(-3) && d.CreatedAt.Date <= startOfLastQuarter.AddDays(-1))
                            .Count();
                    break;

                case "thisyear":

                    // The full previous calendar year, January 1 through December 31.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date >= startOfLastYear && d.CreatedAt.Date <= endOfLastYear)
                            .Count();
                    break;

                case "lastyear":

                    // Moving both ends back a year gives the calendar year two years ago.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date >= startOfLastYear.AddYears(-1) && d.CreatedAt.Date <= endOfLastYear.AddYears(-1))
                            .Count();
                    break;

                // Here the caller's range is used as given, not shifted back.
                case "custom":

                    // from and to are nullable, so if either is null the lifted comparison is
                    // false for every document and the count is 0.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date >= from && d.CreatedAt.Date <= to)
                            .Count();
                    break;
            
                // Any unrecognised name falls back to today's revision-request count with no
                // backward shift.
                default:
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.RevisionRequest && d.CreatedAt.Date == DateTime.UtcNow.Date)
                            .Count();
                    break;
            }

            return count;
        }


        /// <summary>
        /// Retrieves the count of completed documents based on the specified type and additional parameters.
        /// </summary>
        /// <param name="type">The type of count to retrieve (today, yesterday, thisweek, lastweek, etc.).</param>
        /// <param name="from">The start date for custom range retrieval.</param>
        /// <param name="to">The end date for custom range retrieval.</param>
        /// <param name="workspaceId">The ID of the workspace containing the documents.</param>
        /// <returns>The count of completed documents based on the specified type and parameters.</returns>
        private async Task<int> GetCompletedCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            // The load and date setup mirror the revised count above; only the status filter and
            // the ranges chosen per case differ.
            var workspace = await _context.Workspaces
                .Where(w => w.Id == workspaceId)
                .Include(w => w.Documents.Where(d=> d.Type == DocumentType.Document))
                .FirstOrDefaultAsync();

            if (workspace == null)
                return 0;

            int count = 0;

            var today = DateTime.UtcNow.Date;

            // Same Monday-based week start as above: on Wednesday this steps back 2 days, and on
            // Sunday it steps back 6.
            var startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var startOfLastWeek = startOfWeek.AddDays(-7);
            var endOfLastWeek = startOfLastWeek.AddDays(6);

            var startOfMonth = new DateTime(today.Year, today.Month, 1);
            var startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            // The last day of last month, for example Feb 28 or 29 when today is in March.
            var endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);

            var cMonth = DateTime.UtcNow.Month;

            // For example, month 11 gives (10/3)*3+1 = 10, so the current quarter starts Oct 1 and
            // last quarter runs Jul 1 through Sep 30.
            var startOfQuarter = new DateTime(DateTime.UtcNow.Year, (cMonth - 1) / 3 * 3 + 1, 1);
            var startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, (cMonth - 1) / 3 * 3 + 1, 1).AddMonths(-3);
            var endOfLastQuarter = new DateTime(DateTime.UtcNow.Year, (cMonth - 1) / 3 * 3 + 1, 1).AddDays(-1);

            var startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);
            var startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            var endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);
            
            // Unlike the revised count, each name here means its own period, and each "this..."
            // case runs from the period start through today inclusive.
            switch (type.ToLower())
            {
                case "today":

                    // "today" and the default case apply the same filter.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date == DateTime.UtcNow.Date)
                            .Count();
                    break;

                case "yesterday":

                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date == DateTime.UtcNow.Date.AddDays(-1))
                            .Count();
                    break;

                case "thisweek":

                    // From this week's Monday through today. On a Monday this is a single day.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfWeek && d.CreatedAt.Date <= today)
                            .Count();
                    break;

                case "lastweek":

                    // The previous full Monday-to-Sunday week.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfLastWeek && d.CreatedAt.Date <= endOfLastWeek)
                            .Count();
                    break;

                case "thismonth":

                    // Month to date, from the 1st through today.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfMonth && d.CreatedAt.Date <= today)
                            .Count();
                    break;

                case "lastmonth":

                    // The whole previous calendar month.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfLastMonth && d.CreatedAt.Date <= endOfLastMonth)
                            .Count();
                    break;

                case "thisquarter":

                    // Quarter to date, from the quarter's first day through today.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfQuarter && d.CreatedAt.Date <= today)
                            .Count();
                    break;

                case "lastquarter":

                    // The whole previous quarter, crossing into the prior year when today is in
                    // January.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfLastQuarter && d.CreatedAt.Date <= endOfLastQuarter)
                            .Count();
                    break;

                case "thisyear":

                    // Year to date, from January 1 through today.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfYear && d.CreatedAt.Date <= today)
                            .Count();
                    break;

                case "lastyear":

                    // The whole previous calendar year.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= startOfLastYear && d.CreatedAt.Date <= endOfLastYear)
                            .Count();
                    break;

                case "custom":

                    // Counts within the caller's range with both ends inclusive by day; a null
                    // bound yields 0, as in the revised count.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date >= from && d.CreatedAt.Date <= to)
                            .Count();
                    break;

                default:
                    // An unrecognised name counts only documents created today.
                    count = workspace.Documents
                            .Where(d => d.Status == DocumentStatus.Completed && d.CreatedAt.Date == DateTime.UtcNow.Date)
                            .Count();
                    break;
            }

            return count;
        }
    }
}
