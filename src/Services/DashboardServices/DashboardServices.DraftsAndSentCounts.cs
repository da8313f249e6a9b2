/*
 * Counts a workspace's documents of document type for dashboard figures: Draft documents for the
 * period just before a named one, and Sent documents for the named period itself. Each helper
 * loads the workspace and its documents in one query, then filters that collection in memory by
 * status and by creation date. The date bounds come from the current UTC date. The period name is
 * matched without regard to case, and an unknown name falls back to the current UTC date. Each
 * helper returns 0 when the workspace id matches no row.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;

using e_signature_dotnet.Models;
using e_signature_dotnet.Services.DashboardServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace e_signature_dotnet.src.Services.DashboardServices
{
    public partial class DashboardServices : IDashboardServices
    {
         /// <summary>
         /// Moves each named period one step back: "today" counts drafts created yesterday,
         /// "thismonth" counts last calendar month, and "thisyear" counts last year. Only "custom"
         /// and unknown names keep their own dates. The type argument must not be null.
         /// </summary>
         private async Task<int> GetPreviousDraftsCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            // The filtered Include loads only documents of type Document, so every count below
            // works over that set and never sees other document types.
            var workspace = await _context.Workspaces
                .Where(w => w.Id == workspaceId)
                .Include(w => w.Documents.Where(d => d.Type == DocumentType.Document))
                .FirstOrDefaultAsync();

            if (workspace == null)
            {
                return 0; // Return 0 if the workspace is not found
            }

            int draftsCount =  0;
            DateTime today = DateTime.UtcNow.Date;
            // Week bounds treat Monday as day one; Sunday (DayOfWeek 0) belongs to the week that
            // began six days before. For Wednesday 2024-05-15 it gives Monday 2024-05-13.
            DateTime startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            // endOfLastWeek is the Sunday of last week and is an inclusive bound, because every
            // case compares .Date with <=. From Monday 2024-05-13 the week runs from 2024-05-06
            // through 2024-05-12.
            DateTime startOfLastWeek = startOfWeek.AddDays(-7);
            DateTime endOfLastWeek = startOfLastWeek.AddDays(6);
            DateTime startOfMonth = new DateTime(today.Year, today.Month, 1);
            // AddMonths steps back across the year boundary. In January 2025 this gives
            // 2024-12-01, and endOfLastMonth becomes 2024-12-31.
            DateTime startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            DateTime endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);
            int currentMonth = DateTime.UtcNow.Month;
            // Integer division maps a month to its quarter's first month. May gives ((5-1)/3)*3+1
            // = 4, so April 1, and the previous quarter runs from January 1 to March 31. In
            // February, the previous quarter starts on October 1 of the prior year.
            DateTime startOfQuarter = new DateTime(DateTime.UtcNow.Year, ((currentMonth - 1) / 3) * 3 + 1, 1);
            DateTime startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, ((currentMonth - 1) / 3) * 3 + 1, 1).AddMonths(-3);
            DateTime endOfLastQuarter = startOfQuarter.AddDays(-1);
            DateTime startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);
            DateTime startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            DateTime endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);

            // ToLower makes the switch ignore case, so "ThisWeek" selects the same case as
            // "thisweek".
            switch (type.ToLower())
            {
                case "today":
                    // The draft count for "today" matches the date one day back.
                    draftsCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Draft && d.CreatedAt.Date == DateTime.UtcNow.AddDays(-1).Date).Count();
                    break;
                case "yesterday":
                    draftsCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Draft && d.CreatedAt.Date == DateTime.UtcNow.AddDays(-2).Date).Count();
                    break;
                case "thisweek":
                    // For "thisweek", whole days Monday through Sunday of the previous week are
                    // counted.
                    draftsCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Draft && d.CreatedAt.Date >= startOfLastWeek && d.CreatedAt.Date <= endOfLastWeek).Count();
                    break;
                case "lastweek":
                    // Both week bounds move back seven days, giving the week before last.
                    draftsCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Draft && d.CreatedAt.Date >= startOfLastWeek.AddDays(-7) && d.CreatedAt.Date <= endOfLastWeek.AddDays(-7)).Count();
                    break;
                case "thismonth":
                    // The whole previous calendar month is counted, first day to last day.
                    draftsCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Draft && (d.CreatedAt.Date >= startOfLastMonth && d.CreatedAt.Date <= endOfLastMonth)).Count();
                    break;
                case "lastmonth":
                    // The period before last month is the calendar month before it.
                    draftsCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Draft && (d.CreatedAt.Date >= startOfLastMonth.AddMonths(-1) && d.CreatedAt.Date <= startOfLastMonth.AddDays(-1))).Count();
                    break;
                case "thisquarter":
                    // The whole previous quarter is counted, for example January 1 to March 31
                    // when today falls in May.
                    draftsCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Draft && (d.CreatedAt.Date >= startOfLastQuarter && d.CreatedAt.Date <= endOfLastQuarter)).Count();
                    break;
                case "lastquarter":
                    // The quarter before the previous one, ending the day before it starts.
                    draftsCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Draft && (d.CreatedAt.Date >= startOfLastQuarter.AddMonths(-3) && d.CreatedAt.Date <= startOfLastQuarter.AddDays(-1))).Count();
                    break;
                case "thisyear":
                    // The whole previous calendar year is counted, January 1 to December 31.
                    draftsCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Draft && (d.CreatedAt.Date >= startOfLastYear && d.CreatedAt.Date <= endOfLastYear)).Count();
                    break;
                case "lastyear":
                    // Both year bounds move back one year, giving the year before last.
                    draftsCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Draft && (d.CreatedAt.Date >= startOfLastYear.AddYears(-1) && d.CreatedAt.Date <= endOfLastYear.AddYears(-1))).Count();
                    break;
                case "custom":
                    // The custom range is used as given, without a shift, and both ends are
                    // inclusive by date. A null from or to makes the lifted comparison false for
                    // every document, so the count is 0.
                    draftsCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Draft && (d.CreatedAt.Date >= from && d.CreatedAt.Date <= to)).Count();
                    break;
                default:
                    // An unknown period name counts drafts created on the current UTC date, with
                    // no shift.
                    draftsCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Draft && d.CreatedAt.Date == DateTime.UtcNow.Date).Count();
                    break;
            }

            return draftsCount;
        }

        /// <summary>
        /// Counts Sent documents inside the named period. The current periods ("thisweek",
        /// "thismonth", "thisquarter", "thisyear") run from their first day through today
        /// inclusive. The "last" periods cover the whole previous week, month, quarter or year.
        /// </summary>
        private async Task<int> GetSentCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            // The same filtered load as for drafts, so only documents of type Document are
            // counted.
            var workspace = await _context.Workspaces
                .Where(w => w.Id == workspaceId)
                .Include(w => w.Documents.Where(d => d.Type == DocumentType.Document))
                .FirstOrDefaultAsync();

            if (workspace == null)
            {
                return 0; // Return 0 if the workspace is not found
            }

            int sentCount = 0;
            DateTime today = DateTime.UtcNow.Date;
            // Monday-based week start; on a Sunday this steps back six days to the Monday before.
            DateTime startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            DateTime startOfLastWeek = startOfWeek.AddDays(-7);
            DateTime endOfLastWeek = startOfLastWeek.AddDays(6);
            DateTime startOfMonth = new DateTime(today.Year, today.Month, 1);
            DateTime startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            DateTime endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);
            var curMonth = DateTime.UtcNow.Month;
            // The same quarter arithmetic as for drafts: August gives ((8-1)/3)*3+1 = 7, so July
            // 1.
            DateTime startOfQuarter = new DateTime(DateTime.UtcNow.Year, ((curMonth - 1) / 3) * 3 + 1, 1);
            DateTime startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, ((curMonth - 1) / 3) * 3 + 1, 1).AddMonths(-3);
            DateTime endOfLastQuarter = startOfQuarter.AddDays(-1);
            DateTime startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);
            DateTime startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            DateTime endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);

            switch (type.ToLower())
            {
                case "today":
                    // Sent counts are not shifted: "today" matches the current UTC date.
                    sentCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Sent && d.CreatedAt.Date == DateTime.UtcNow.Date).Count();
                    break;
                case "yesterday":
                    sentCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Sent && d.CreatedAt.Date == DateTime.UtcNow.AddDays(-1).Date).Count();
                    break;
                case "thisweek":
                    // The current week runs from Monday up to and including today, so on a Monday
                    // only that day counts.
                    sentCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Sent && d.CreatedAt.Date >= startOfWeek && d.CreatedAt.Date <= today).Count();
                    break;
                case "lastweek":
                    sentCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Sent && d.CreatedAt.Date >= startOfLastWeek && d.CreatedAt.Date <= endOfLastWeek).Count();
                    break;
                case "thismonth":
                    // The current month runs from its first day through today.
                    sentCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Sent && d.CreatedAt.Date >= startOfMonth && d.CreatedAt.Date <= today).Count();
                    break;
                case "lastmonth":
                    sentCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Sent && d.CreatedAt.Date >= startOfLastMonth && d.CreatedAt.Date <= endOfLastMonth).Count();
                    break;
                case "thisquarter":
                    // The current quarter runs from its first day through today, for example April
                    // 1 to May 15.
                    sentCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Sent && (d.CreatedAt.Date >= startOfQuarter && d.CreatedAt.Date <= today)).Count();
                    break;
                case "lastquarter":
                    sentCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Sent && (d.CreatedAt.Date >= startOfLastQuarter && d.CreatedAt.Date <= endOfLastQuarter)).Count();
                    break;
                case "thisyear":
                    // The current year runs from January 1 through today.
                    sentCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Sent && (d.CreatedAt.Date >= startOfYear && d.CreatedAt.Date <= today)).Count();
                    break;
                case "lastyear":
                    sentCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Sent && (d.CreatedAt.Date >= startOfLastYear && d.CreatedAt.Date <= endOfLastYear)).Count();
                    break;
                case "custom":
                    // Inclusive custom range. A null bound makes every comparison false, so the
                    // result is 0.
                    sentCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Sent && (d.CreatedAt.Date >= from && d.CreatedAt.Date <= to)).Count();
                    break;
                default:
                    // An unknown period name gives the same result as "today".
                    sentCount = workspace.Documents.Where(d => d.Status == DocumentStatus.Sent && d.CreatedAt.Date == DateTime.UtcNow.Date).Count();
                    break;
            }

            return sentCount;
        }
    }
}
