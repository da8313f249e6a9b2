/*
 * Builds the signed-in user's dashboard. It reads the user id from the JWT and loads the card
 * layout of the user's active organization. It then fills each card with a count for the chosen
 * period and a count from the matching previous-period helper, all scoped to the workspace the
 * user has selected. The counts come from per-status helpers that share one set of period names
 * ("today", "thisweek", "lastquarter", "custom" and so on) and take the same type, from, to and
 * workspace arguments. It also deletes single chat messages by id. Each public method catches any
 * exception and returns it as a ResponseType with status 500 and the exception message, so callers
 * read outcomes from StatusCode rather than from thrown errors.
 */
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.DashboardDto;
using System.Security.Claims;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Services.DashboardServices;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;

namespace e_signature_dotnet.src.Services.DashboardServices
{
    public partial class DashboardServices : IDashboardServices
    {
        /// <summary>
        /// Shared EF Core context: the counting helpers read through it and RemoveChat writes
        /// through it.
        /// </summary>
        private readonly DatabaseContext _context;
        /// <summary>
        /// Supplies the caller's user id, so GetDashBoardStats takes no user id argument.
        /// </summary>
        private readonly IJwtToken _jwtToken;
        private readonly ITimezoneHelper _timezoneHelper;

        /// <summary>
        /// The constructor only stores the three injected dependencies.
        /// </summary>
        public DashboardServices(DatabaseContext context, IJwtToken jwtToken, ITimezoneHelper timezoneHelper)
        {
            _context = context;
            _jwtToken = jwtToken;
            _timezoneHelper = timezoneHelper;
        }

        public async Task<ResponseType> RemoveChat(int messageId)
        {
            try
            {
                // FindAsync looks up by primary key and checks entities already tracked by this
                // context before it queries the database.
                var message = await _context.Messages.FindAsync(messageId);

                if (message == null)
                {
                    // A missing id gives 404 and nothing is deleted.
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such message found with the provided id.",
                    };
                }

                // Remove only marks the entity for deletion. Nothing reaches the database until
                // SaveChangesAsync runs.
                _context.Messages.Remove(message);
                await _context.SaveChangesAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Message removed successfully.",
                };
            }
            catch (Exception ex)
            {
                // Failures from the lookup or the save come back as 500 with the raw exception
                // message instead of propagating.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseType> GetDashBoardStats(string type, DateTime? from, DateTime? to)
        {
            try
            {
                int userId = _jwtToken.ExtractUserId();
                // The user is needed only for ActiveOrganizationId, which picks which card layout
                // is shown.
                User? currentUser = await _context.Users.FindAsync(userId);

                // Cards are projected into DTOs, so the count and PreviousCount values written
                // later stay on the response objects and are not tracked or saved. Ordering by
                // Index fixes the order the dashboard shows them in.
                List<ViewCardsIndexingsDto> listOfCards = await _context.organizationCardIndexings
                    .Where(x => x.OrganizationId == currentUser.ActiveOrganizationId)
                    .Select(s => new ViewCardsIndexingsDto
                    {
                        Id = s.Id,
                        CardName = s.CardName,
                        OrganizationId = s.OrganizationId,
                        Index = s.Index
                    }).OrderBy(x => x.Index).ToListAsync();

                ViewDashboardStatsDto stats = new ViewDashboardStatsDto();

                // Getting Current Active User workspace
                UserWorkspace? currentActiveWorkspace = await _context.UserWorkspaces
                    .Where(w => w.UserId == userId && w.IsSelected == true)
                    .FirstOrDefaultAsync();

                // With no selected workspace there is nothing to count. All eight count keys are
                // set to zero and both recent lists are empty, which gives the client the same
                // shape as a normal response.
                if (currentActiveWorkspace == null)
                {
                    stats.documentCounts.Add("draftDocuments", 0);
                    stats.documentCounts.Add("sentDocuments", 0);
                    stats.documentCounts.Add("viewedDocuments", 0);
                    stats.documentCounts.Add("revisedDocuments", 0);
                    stats.documentCounts.Add("completedDocuments", 0);
                    stats.documentCounts.Add("declinedDocuments", 0);
                    stats.documentCounts.Add("cancelledDocuments", 0);
                    stats.documentCounts.Add("expiredDocuments", 0);
                    stats.RecentDocuments = new List<RecentDocumentsDashboardDto>();
                    stats.RecentActivities = new List<RecentActivitiesDashboardDto>();

                    if (listOfCards.Any())
                    {
                        // Cards are still returned here, but their count fields keep the DTO
                        // defaults.
                        stats.ViewCards = listOfCards;
                    }

                    return new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Data found.",
                        Data = stats
                    };
                }

                // Each card name selects a current-period helper and a previous-period helper for
                // the same status. The current value goes both into the card and into
                // documentCounts under a fixed key. Unlike the empty-workspace branch,
                // documentCounts only gets keys for cards this organization actually has.
                foreach (var card in listOfCards)
                {
                    switch (card.CardName)
                    {
                        case "Sent Documents":

                            // Each helper result is awaited before the next call, so the loop runs
                            // its queries one after another on the shared context.
                            var sentCount = await GetSentCount(type, from, to, currentActiveWorkspace.WorkspaceId);
                            var previousSentCount = await GetPreviousSentCount(type, from, to, currentActiveWorkspace.WorkspaceId);

                            stats.documentCounts.Add("sentDocuments", sentCount);
                            card.count = sentCount;
                            card.PreviousCount = previousSentCount;
                            break;

                        case "Draft Documents":

                            var draftCount = await GetDraftsCount(type, from, to, currentActiveWorkspace.WorkspaceId);
                            var previousDraftsCount = await GetPreviousDraftsCount(type, from, to, currentActiveWorkspace.WorkspaceId);

                            stats.documentCounts.Add("draftDocuments", draftCount);
                            card.count = draftCount;
                            card.PreviousCount = previousDraftsCount;
                            break;

                        case "Declined Documents":

                            var declinedCount = await GetDeclinedCount(type, from, to, currentActiveWorkspace.WorkspaceId);
                            var previousDeclinedCount = await GetPreviousDeclinedCount(type, from, to, currentActiveWorkspace.WorkspaceId);

                            stats.documentCounts.Add("declinedDocuments", declinedCount);
                            card.count = declinedCount;
                            card.PreviousCount = previousDeclinedCount;
                            break;

                        case "Expired Documents":

                            var expiredCount = await GetExpiredCount(type, from, to, currentActiveWorkspace.WorkspaceId);
                            var previousExpiredCount = await GetPreviousExpiredCount(type, from, to, currentActiveWorkspace.WorkspaceId);

                            stats.documentCounts.Add("expiredDocuments", expiredCount);
                            card.count = expiredCount;
                            card.PreviousCount = previousExpiredCount;
                            break;

                        case "Completed Documents":

                            var completedCount = await GetCompletedCount(type, from, to, currentActiveWorkspace.WorkspaceId);
                            var previousCompletedCount = await GetPreviousCompletedCount(type, from, to, currentActiveWorkspace.WorkspaceId);

                            stats.documentCounts.Add("completedDocuments", completedCount);
                            card.count = completedCount;
                            card.PreviousCount = previousCompletedCount;
                            break;

                        case "Viewed Documents":

                            var viewedCount = await GetViewedCount(type, from, to, currentActiveWorkspace.WorkspaceId);
                            var previousViewedCount = await GetPreviousViewedCount(type, from, to, currentActiveWorkspace.WorkspaceId);

                            stats.documentCounts.Add("viewedDocuments", viewedCount);
                            card.count = viewedCount;
                            card.PreviousCount = previousViewedCount;
                            break;

                        case "Revised Documents":

                            var revisedCount = await GetRevisedCount(type, from, to, currentActiveWorkspace.WorkspaceId);
                            var previousRevisedCount = await GetPreviousRevisedCount(type, from, to, currentActiveWorkspace.WorkspaceId);

                            stats.documentCounts.Add("revisedDocuments", revisedCount);
                            card.count = revisedCount;
                            card.PreviousCount = previousRevisedCount;
                            break;

                        // The Cancelled card is counted by the Voided helpers, and its key is
                        // cancelledDocuments.
                        case "Cancelled Documents":

                            var canceledCount = await GetVoidedCount(type, from, to, currentActiveWorkspace.WorkspaceId);
                            var previousVoidedCount = await GetPreviousVoidedCount(type, from, to, currentActiveWorkspace.WorkspaceId);

                            stats.documentCounts.Add("cancelledDocuments", canceledCount);
                            card.count = canceledCount;
                            card.PreviousCount = previousVoidedCount;
                            break;

                        // A card name that matches none of the cases is returned with no counts
                        // filled in and adds no key.
                        default:
                            break;
                    }

                }

                // Both recent lists are scoped to the selected workspace, not to the organization.
                stats.RecentDocuments = await GetRecentDocuments(currentActiveWorkspace.WorkspaceId);
                stats.RecentActivities = await GetRecentActivities(currentActiveWorkspace.WorkspaceId);
                // Activities are re-sorted newest first here, whatever order GetRecentActivities
                // returned them in.
                stats.RecentActivities = stats.RecentActivities.OrderByDescending(x => x.CreatedAt).ToList();

                // If the organization has no cards, ViewCards keeps whatever the DTO initializes
                // it to.
                if (listOfCards.Any())
                {
                    stats.ViewCards = listOfCards;
                }

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Data found.",
                    Data = stats
                };
            }
            catch (Exception ex)
            {
                // A null type reaching a helper's ToLower, or any query failure, ends up here as a
                // 500.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Counts Draft documents of type Document in the workspace whose CreatedAt date falls in
        /// the period named by type. An unknown name counts today only, and a missing workspace
        /// gives 0.
        /// </summary>
        private async Task<int> GetDraftsCount(string type, DateTime? from, DateTime? to, int workspaceId)
        {
            // The filtered Include loads only Document-type rows into workspace.Documents. The
            // status and date filters below then run in memory on that loaded collection.
            var workspace = await _context.Workspaces
                .Where(w => w.Id == workspaceId)
                .Include(w => w.Documents.Where(d => d.Type == DocumentType.Document))
                .FirstOrDefaultAsync();

            if (workspace == null)
                return 0;

            int sentCount = 0;

            // Define analytics filters
            DateTime today = DateTime.UtcNow.Date;
            // Weeks start on Monday. The offset maps Sunday (0) to 6 and Monday (1) to 0, so on a
            // Wednesday (3) it steps back 2 days.
            DateTime startOfWeek = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            DateTime startOfLastWeek = startOfWeek.AddDays(-7);
            // Last week runs from Monday to Sunday inclusive, because the comparisons below use <=
            // on whole dates.
            DateTime endOfLastWeek = startOfLastWeek.AddDays(6);
            DateTime startOfMonth = new DateTime(today.Year, today.Month, 1);
            DateTime startOfLastMonth = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            // The end of last month is the day before the first of this month, which covers months
            // of 28 to 31 days without special cases.
            DateTime endOfLastMonth = startOfLastMonth.AddMonths(1).AddDays(-1);
            // (Month - 1) / 3 * 3 + 1 gives the first month of the quarter. For May (5) that is 4
            // / 3 = 1, then 1 * 3 + 1 = 4, which is April.
            DateTime startOfQuarter = new DateTime(DateTime.UtcNow.Year, (DateTime.UtcNow.Month - 1) / 3 * 3 + 1, 1);
            // Stepping back three months crosses into the previous year during January to March
            // and gives October.
            DateTime startOfLastQuarter = new DateTime(DateTime.UtcNow.Year, (DateTime.UtcNow.Month - 1) / 3 * 3 + 1, 1).AddMonths(-3);
            // The last quarter ends the day before the current quarter starts.
            DateTime endOfLastQuarter = new DateTime(DateTime.UtcNow.Year, (DateTime.UtcNow.Month - 1) / 3 * 3 + 1, 1).AddDays(-1);
            DateTime startOfYear = new DateTime(DateTime.UtcNow.Year, 1, 1);
            DateTime startOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 1, 1);
            DateTime endOfLastYear = new DateTime(DateTime.UtcNow.Year - 1, 12, 31);

            // type is matched case-insensitively through ToLower, and a null type throws here.
            switch (type.ToLower())
            {
                case "today":
                    // today and yesterday compare against UtcNow directly, so day boundaries are
                    // UTC midnights.
                    sentCount = workspace.Documents.Count(d =>
                        d.Status == DocumentStatus.Draft &&
                        d.CreatedAt.Date == DateTime.UtcNow.Date);
                    break;
                case "yesterday":
                    sentCount = workspace.Documents.Count(d =>
                        d.Status == DocumentStatus.Draft &&
                        d.CreatedAt.Date == DateTime.UtcNow.AddDays(-1).Date);
                    break;
                case "thisweek":
                    sentCount = workspace.Documents.Count(d =>
                        d.Status == DocumentStatus.Draft &&
                        d.CreatedAt.Date >= startOfWeek && d.CreatedAt.Date <= today);
                    break;
                case "lastweek":
                    sentCount = workspace.Documents.Count(d =>
                        d.Status == DocumentStatus.Draft &&
                        d.CreatedAt.Date >= startOfLastWeek && d.CreatedAt.Date <= endOfLastWeek);
                    break;
                case "thismonth":
                    sentCount = workspace.Documents.Count(d =>
                        d.Status == DocumentStatus.Draft &&
                        d.CreatedAt.Date >= startOfMonth && d.CreatedAt.Date <= today);
                    break;
                case "lastmonth":
                    sentCount = workspace.Documents.Count(d =>
                        d.Status == DocumentStatus.Draft &&
                        d.CreatedAt.Date >= startOfLastMonth && d.CreatedAt.Date <= endOfLastMonth);
                    break;
                case "thisquarter":
                    sentCount = workspace.Documents.Count(d =>
                        d.Status == DocumentStatus.Draft &&
                        d.CreatedAt.Date >= startOfQuarter && d.CreatedAt.Date <= today);
                    break;
                case "lastquarter":
                    sentCount = workspace.Documents.Count(d =>
                        d.Status == DocumentStatus.Draft &&
                        d.CreatedAt.Date >= startOfLastQuarter && d.CreatedAt.Date <= endOfLastQuarter);
                    break;
                case "thisyear":
                    sentCount = workspace.Documents.Count(d =>
                        d.Status == DocumentStatus.Draft &&
                        d.CreatedAt.Date >= startOfYear && d.CreatedAt.Date <= today);
                    break;
                case "lastyear":
                    sentCount = workspace.Documents.Count(d =>
                        d.Status == DocumentStatus.Draft &&
                        d.CreatedAt.Date >= startOfLastYear && d.CreatedAt.Date <= endOfLastYear);
                    break;
                // from and to are nullable. When either is null the lifted comparison is false, so
                // the custom count is 0. A to value at midnight still includes documents created
                // on that day, because only the date part of CreatedAt is compared.
                case "custom":
                    sentCount = workspace.Documents.Count(d =>
                        d.Status == DocumentStatus.Draft &&
                        d.CreatedAt.Date >= from && d.CreatedAt.Date <= to);
                    break;
                // Any period name not listed above falls back to today's count.
                default:
                    sentCount = workspace.Documents.Count(d =>
                        d.Status == DocumentStatus.Draft &&
                        d.CreatedAt.Date == DateTime.UtcNow.Date);
                    break;
            }

            return sentCount;
        }
    }
}
