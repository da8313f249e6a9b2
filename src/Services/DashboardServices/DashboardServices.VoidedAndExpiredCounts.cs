/*
 * Counts a workspace's documents of type Document that have a given status and were created within
 * a named reporting period. Both methods load the workspace with its Document-type documents in
 * one query and build UTC calendar boundaries with Monday-based weeks. They then filter the loaded
 * list in memory by status and by the date part of CreatedAt. GetExpiredCount counts Expired
 * documents in the named period itself. GetPreviousVoidedCount counts Cancelled documents in the
 * period one step earlier.
 */
using AutoMapper.Internal;
using AutoMapper.QueryableExtensions;
using AutoMapper;
using ClosedXML.Excel;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.Services.DashboardServices;
using iTextSharp.text.exceptions;
using iTextSharp.text;
using iTextSharp.text.pdf;
using MailKit.Net.Smtp;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System.Linq.Expressions;
using System.Text.Json;
using static System.Runtime.InteropServices.JavaScript.JSType;
using MimeKit;
using System.Web;
using e_signature_dotnet.Configurations;

namespace e_signature_dotnet.src.Services.DashboardServices
{
    public partial class DashboardServices : IDashboardServices
    {
        #region GetPreviousVoidedCount
        /// <summary>
        /// Returns the Cancelled count for the period just before the one named by type. For
        /// example, "thisweek" counts the previous Monday-to-Sunday week and "today" counts
        /// yesterday, while "custom" and unrecognised keys are not shifted. type must be non-null
        /// because ToLower is called on it, and matching is case-insensitive.
        /// </summary>
        private async Task<int> GetPreviousVoidedCount(string type,  DateTime? from,  DateTime? to,int workspaceId)
        {
            // The filtered Include limits the loaded Documents to Type Document inside the
            // database query. The later Where calls run in memory on that list, so every case
            // counts from this one loaded set.
            var workspace = await _context.Workspaces.Where(w => w.Id == workspaceId).Include(w => w.Documents.Where(d => d.Type == DocumentType.Document)).FirstOrDefaultAsync();
            // An unknown workspaceId yields 0 rather than an error.
            if (workspace == null)
            {
                return 0;
            }
            int count = 0;
            // All boundaries are UTC dates at midnight and are compared with CreatedAt.Date, so
            // each end day is included whole: a document created at 23:59 on the last Sunday still
            // counts.
            var today = DateTime.UtcNow.Date;
            // Computes days since Monday: Wednesday gives (3 + 6) % 7 = 2 and Sunday gives (0 + 6)
            // % 7 = 6, so startOfWeek is the latest Monday on or before today.
            var startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var startOfLastWeek = startOfWeek.AddDays(-7);
            var endOfLastWeek = startOfLastWeek.AddDays(6);
            var startOfMonth = new DateTime(today.Year, today.Month, 1);
            // In March this is 1 February and endOfLastMonth is 28 or 29 February. In January,
            // AddMonths(-1) rolls back to 1 December of the prior year.
            var startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            var endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);
            // Derives the quarter number 1–4 from the month. For example, May gives (5 - 1) / 3 +
            // 1 = 2, so startOfQuarter is 1 April, startOfLastQuarter is 1 January and
            // endOfLastQuarter is 31 March. In quarter 1, startOfLastQuarter becomes 1 October of
            // the prior year.
            var currentQuarter = (DateTime.UtcNow.Month - 1) / 3 + 1;
            var startOfQuarter = new DateTime(DateTime.UtcNow.Year, (currentQuarter - 1) * 3 + 1, 1);
            var startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, (currentQuarter - 1) * 3 + 1, 1).AddMonths(-3);
            var endOfLastQuarter = startOfQuarter.AddDays(-1);
            var startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);
            var startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            var endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);
            switch (type.ToLower())
            {
                case "today":
                    // Periods are matched on the creation date, not the date the document was
                    // cancelled, and "today" here counts documents created yesterday.
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date == DateTime.UtcNow.Date.AddDays(-1)).Count();
                    break;
                case "yesterday":
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date == DateTime.UtcNow.Date.AddDays(-2)).Count();
                    break;
                case "thisweek":
                    // Counts the Monday-to-Sunday week before the current one.
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date >= startOfLastWeek && d.CreatedAt.Date <= endOfLastWeek).Count();

                    break;
                case "lastweek":
                    // Both ends move back seven days, giving the week before last.
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date >= startOfLastWeek.AddDays(-7) && d.CreatedAt.Date <= endOfLastWeek.AddDays(-7)).Count();

                    break;
                case "thismonth":
                    // Counts the whole previous calendar month, from its first to its last day.
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date >= startOfLastMonth && d.CreatedAt.Date <= endOfLastMonth).Count();
                    break;
                case "lastmonth":
                    // The calendar month before last month.
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date >= startOfLastMonth.AddMonths(-1) && d.CreatedAt.Date <= startOfLastMonth.AddDays(-1)).Count();

                    break;
                case "thisquarter":
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date >= startOfLastQuarter && d.CreatedAt.Date <= endOfLastQuarter).Count();

                    break;
                case "lastquarter":
                    // "lastquarter" counts the quarter before last quarter.
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date >= startOfLastQuarter.AddMonths(-3) && d.CreatedAt.Date <= startOfLastQuarter.AddDays(-1)).Count();

                    break;
                case "thisyear":
                    // Counts 1 January to 31 December of the prior year.
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date >= startOfLastYear && d.CreatedAt.Date <= endOfLastYear).Count();
                    break;
                case "lastyear":
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date >= startOfLastYear.AddYears(-1) && d.CreatedAt.Date <= endOfLastYear.AddYears(-1)).Count();

                    break;
                case "custom":
                    // from and to are nullable, and if either is null the lifted comparison is
                    // false for every document, so the count is 0. Both ends are inclusive, and
                    // unlike the named periods this range is not shifted back.
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date >= from && d.CreatedAt.Date <= to).Count();
                    break;
                default:
                    // Unrecognised types fall back to documents created today, unshifted.
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Cancelled && d.CreatedAt.Date == DateTime.UtcNow.Date).Count();
                    break;

            }
            return count;
        }
        #endregion GetPreviousVoidedCount

        #region GetExpiredCount
        /// <summary>
        /// Counts Expired documents created within the period named by type itself, using the same
        /// keys and boundaries as GetPreviousVoidedCount. The current periods ("thisweek",
        /// "thismonth", "thisquarter" and "thisyear") run from their start up to today inclusive.
        /// </summary>
        private async Task<int> GetExpiredCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            var workspace = await _context.Workspaces.Where(w => w.Id == workspaceId).Include(w => w.Documents.Where(d => d.Type == DocumentType.Document)).FirstOrDefaultAsync();
            if (workspace == null)
            {
                return 0;
            }
            int count = 0;
            var today = DateTime.UtcNow.Date;
            var startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var startOfLastWeek = startOfWeek.AddDays(-7);
            var endOfLastWeek = startOfLastWeek.AddDays(6);
            var startOfMonth = new DateTime(today.Year, today.Month, 1);
            var startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            var endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);
            var currentQuarter = (DateTime.UtcNow.Month - 1) / 3 + 1;
            var startOfQuarter = new DateTime(DateTime.UtcNow.Year, (currentQuarter - 1) * 3 + 1, 1);
            var startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, (currentQuarter - 1) * 3 + 1, 1).AddMonths(-3);
            var endOfLastQuarter = startOfQuarter.AddDays(-1);
            var startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);
            var startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            var endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);
            switch (type.ToLower())
            {
                case "today":
                    // As in the voided count, the period is matched on CreatedAt, not on when the
                    // document expired.
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date == DateTime.UtcNow.Date).Count();
                    break;
                case "yesterday":
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date == DateTime.UtcNow.Date.AddDays(-1)).Count();
                    break;
                case "thisweek":
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfWeek && d.CreatedAt.Date <= today).Count();

                    break;
                case "lastweek":
                    // On Wednesday the 10th, startOfWeek is Monday the 8th, so this spans Monday
                    // the 1st to Sunday the 7th.
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfLastWeek && d.CreatedAt.Date <= endOfLastWeek).Count();

                    break;
                case "thismonth":
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfMonth && d.CreatedAt.Date <= today).Count();
                    break;
                case "lastmonth":
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfLastMonth && d.CreatedAt.Date <= endOfLastMonth).Count();

                    break;
                case "thisquarter":
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfQuarter && d.CreatedAt.Date <= today).Count();

                    break;
                case "lastquarter":
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfLastQuarter && d.CreatedAt.Date <= endOfLastQuarter).Count();

                    break;
                case "thisyear":
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfYear && d.CreatedAt.Date <= today).Count();
                    break;
                case "lastyear":
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfLastYear && d.CreatedAt.Date <= endOfLastYear).Count();

                    break;
                case "custom":
                    // A null from or to makes every comparison false, so the result is 0.
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= from && d.CreatedAt.Date <= to).Count();
                    break;
                default:
                    // Unrecognised types count today's documents, the same as "today".
                    count = workspace.Documents.Where(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date == DateTime.UtcNow.Date).Count();
                    break;

            }
            return count;
        }
        #endregion GetExpiredCount
    }
}
