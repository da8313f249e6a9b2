/*
 * Computes three dashboard figures for one workspace, each loading the workspace with its
 * documents through Entity Framework and then counting, ordering or projecting in memory.
 * GetPreviousExpiredCount counts expired documents in the period just before the one named by the
 * filter type, so a caller can compare against the current count. GetRecentActivities flattens
 * document activities into at most three display rows, with text and times formatted for the
 * user's timezone. GetRecentDocuments lists up to ten of the newest templates. A missing workspace
 * or one with no matching documents yields 0 or an empty list.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.DTO.DashboardDto;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.Models;
using Hangfire;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Mvc;
using e_signature_dotnet.Services.DashboardServices;

namespace e_signature_dotnet.src.Services.DashboardServices;

public partial class DashboardServices : IDashboardServices
{
    private async Task<int> GetPreviousExpiredCount(string type, DateTime? from, DateTime? to, int workspaceId)
    {
        // The filtered Include loads only documents of type Document, so every Count below runs in
        // memory over that subset.
        Workspace baseQuery = await _context.Workspaces
            .Include(w => w.Documents.Where(d => d.Type == DocumentType.Document))
            .FirstOrDefaultAsync(w => w.Id == workspaceId);

        if (baseQuery == null)
        {
            return 0;
        }

        int count = 0;
        DateTime today = DateTime.UtcNow.Date;
        // Days since Monday is ((DayOfWeek + 6) % 7), with Sunday (0) giving 6; subtracting 7 more
        // moves back one week. On a Wednesday (3): (3 + 6) % 7 = 2, so this is the Monday nine
        // days back, and the end is the Sunday six days later.
        DateTime startOfLastWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7) - 7);
        DateTime endOfLastWeek = startOfLastWeek.AddDays(6);
        DateTime startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
        DateTime endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);
        int currentMonth = DateTime.UtcNow.Month;
        // First month of the current quarter: for May (5), ((5 - 1) / 3) * 3 + 1 = 4, so April 1,
        // making the previous quarter January 1 to March 31.
        DateTime thisQuarter = new DateTime(DateTime.UtcNow.Year, ((currentMonth - 1) / 3) * 3 + 1, 1);
        DateTime startOfLastQuarter = thisQuarter.AddMonths(-3);
        DateTime endOfLastQuarter = thisQuarter.AddDays(-1);
        DateTime startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
        DateTime endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);
        switch (type.ToLower())
        {
            // Each case counts the window before the named one: "today" counts yesterday,
            // "thisweek" counts last week, "lastweek" counts the week before that, and so on.
            case "today":
                count = baseQuery.Documents.Count(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date == DateTime.UtcNow.AddDays(-1).Date);

                break;
            case "yesterday":
                count = baseQuery.Documents
                    .Count(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date == DateTime.UtcNow.AddDays(-2).Date);

                break;
            case "thisweek":
                count = baseQuery.Documents
                    .Count(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfLastWeek && d.CreatedAt.Date <= endOfLastWeek);
                break;
            case "lastweek":
                count = baseQuery.Documents
                    .Count(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfLastWeek.AddDays(-7) && d.CreatedAt.Date <= endOfLastWeek.AddDays(-7));
                break;
            case "thismonth":
                count = baseQuery.Documents
                    .Count(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfLastMonth && d.CreatedAt.Date <= endOfLastMonth);
                break;
            case "lastmonth":
                count = baseQuery.Documents
                    .Count(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfLastMonth.AddMonths(-1) && d.CreatedAt.Date <= startOfLastMonth.AddDays(-1));
                break;
            case "thisquarter":
                count = baseQuery.Documents
                    .Count(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfLastQuarter && d.CreatedAt.Date <= endOfLastQuarter);
                break;
            case "lastquarter":
                count = baseQuery.Documents
                    .Count(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfLastQuarter.AddMonths(-3) && d.CreatedAt.Date <= startOfLastQuarter.AddDays(-1));
                break;
            case "thisyear":
                count = baseQuery.Documents
                    .Count(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfLastYear && d.CreatedAt.Date <= endOfLastYear);
                break;
            case "lastyear":
                count = baseQuery.Documents
                    .Count(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= startOfLastYear.AddYears(-1) && d.CreatedAt.Date <= endOfLastYear.AddYears(-1));
                break;
            // from and to are nullable, so if either is null the lifted comparison is false and
            // the count is 0.
            case "custom":
                count = baseQuery.Documents
                    .Count(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date >= from && d.CreatedAt.Date <= to);
                break;
            // Any unrecognised type counts documents created today (UTC).
            default:
                count = baseQuery.Documents
                    .Count(d => d.Status == DocumentStatus.Expired && d.CreatedAt.Date == DateTime.UtcNow.Date);
                break;
        }
        return count;
    }

    private async Task<List<RecentActivitiesDashboardDto>> GetRecentActivities(int workspaceId)
    {
        // Unlike the count query, all document types are loaded here, each with its Activities, so
        // rows can come from any document in the workspace.
        Workspace baseQuery = await _context.Workspaces
                            .Include(w => w.Documents
                            .OrderByDescending(d => d.CreatedAt))
                            .ThenInclude(d => d.Activities)
                            .FirstOrDefaultAsync(w => w.Id == workspaceId);
        if (baseQuery == null)
        {
            return new List<RecentActivitiesDashboardDto>();
        }

        if (!baseQuery.Documents.Any())
        {
            return new List<RecentActivitiesDashboardDto>();
        }

        List<RecentActivitiesDashboardDto> data = new List<RecentActivitiesDashboardDto>();
        // The current user comes from the JWT; the null-forgiving user! means a token naming no
        // existing user would throw here.
        int userId = _jwtToken.ExtractUserId();
        User user = await _context.Users.Where(user => user.Id == userId).FirstOrDefaultAsync();
        string timezone = await TimezoneHelper.GetTimezone(userId, user!.ActiveOrganizationId, _context);

        // Documents are walked newest first and their activities newest first, so the three rows
        // favour the most recent document rather than the most recent activities across all
        // documents.
        foreach (var doc in baseQuery.Documents.OrderByDescending(doc => doc.CreatedAt))
        {
            if (doc.Activities.Count > 0)
            {
                foreach (var activity in doc.Activities.OrderByDescending(x => x.CreatedAt))
                {
                    // Runs a database lookup per activity for the performer's first name.
                    string performedBy = _context.Users.Where(u => u.Id == activity.PerformBy).Select(u => u.FirstName).FirstOrDefault()!;
                    string assignee = "";
                    // An AssignTo of 0 means no assignee, leaving the name empty.
                    if (activity.AssignTo != 0)
                    {
                        assignee = _context.Assignees.Where(u => u.Id == activity.AssignTo).Select(u => u.FirstName).FirstOrDefault()!;
                    }
                    string workspace = doc.Workspace.Title;
                    // Fallbacks apply when the helper returns null for timezone or time format.
                    string timezoneValue = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                    string dateFormatValue = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                    string timeFormatValue = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";
                    var localTime = _timezoneHelper.ConvertToLocalTime(activity.CreatedAt, timezoneValue);
                    // Only the time is formatted; the date value is fetched but not applied.
                    var formattedtime = localTime.ToString(timeFormatValue);
                    RecentActivitiesDashboardDto item = new RecentActivitiesDashboardDto
                    {
                        Id = activity.Id,
                        type = activity.Type.ToString(),
                        time = formattedtime,
                        Name = activity.Type == ActivityType.Assigned
                            ? $"{assignee} @{workspace}"
                            : $"{performedBy} @{workspace}",
                        CreatedAt = activity.CreatedAt
                    };
                    // Replaces the raw enum name in type with a sentence that includes the
                    // document title.
                    if (activity.Type == ActivityType.Created)
                    {
                        item.type = "Created " + doc.Title;
                    }
                    else if (activity.Type == ActivityType.Assigned)
                    {
                        item.type = "Assigned " + doc.Title + " to " + assignee;
                    }
                    else if (activity.Type == ActivityType.Uploaded)
                    {
                        item.type = "Uploaded the " + doc.Title;
                    }
                    else if (activity.Type == ActivityType.Signed)
                    {
                        item.type = "Signed the " + doc.Title;
                    }
                    else if (activity.Type == ActivityType.Shared)
                    {
                        item.type = "Shared the " + doc.Title;
                    }
                    else if (activity.Type == ActivityType.Deleted)
                    {
                        item.type = "Deleted the " + doc.Title;
                    }
                    else
                    {
                        // Any activity type not listed above is worded as an edit.
                        item.type = "Edited the " + doc.Title;
                    }

                    data.Add(item);
                    // This break exits only the inner loop; the check after it also stops the
                    // outer loop once three rows exist.
                    if (data.Count == 3) break;
                };
            }
            if (data.Count == 3) break;
        }
        return data;
    }

    private async Task<List<RecentDocumentsDashboardDto>> GetRecentDocuments(int workspaceId)
    {
        // The Include already filters to templates and orders them, and the projection below
        // repeats both steps in memory before taking ten.
        Workspace workspace = await _context.Workspaces.Include(w => w.Documents.Where(d => d.Type == DocumentType.Template)
                            .OrderByDescending(d => d.CreatedAt)).FirstOrDefaultAsync(w => w.Id == workspaceId);
        if (workspace == null)
        {
            return new List<RecentDocumentsDashboardDto>();
        }
        if (!workspace.Documents.Any())
        {
            return new List<RecentDocumentsDashboardDto>();
        }
        // Projects only Id and Title, asserting Title is non-null.
        List<RecentDocumentsDashboardDto> props = workspace.Documents
          .Where(d => d.Type == DocumentType.Template)
          .OrderByDescending(x => x.CreatedAt)
          .Select(d => new RecentDocumentsDashboardDto
          {
              Id = d.Id,
              Title = d.Title!,
          }).Take(10).ToList();
        return props;
    }
}
