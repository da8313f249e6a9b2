/*
 * Stores, lists, counts, marks and deletes a user's notifications through the EF Core
 * DatabaseContext. Most reads first load the ids of the workspaces the user belongs to from
 * UserWorkspaces, then keep only notifications that are both owned by the user and in one of those
 * workspaces. Listing stacks optional type, date and read filters, pages newest first and adds tab
 * counts and relative "time ago" text. Writes change tracked entities and commit them with one
 * SaveChangesAsync call, returning a ResponseType whose StatusCode follows HTTP codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Notifications;
using e_signature_dotnet.Utils;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Repositories.NotificationRepos
{
    public class NotificationRepo : INotificationRepo
    {
        /// <summary>
        /// One context is shared by every method, so SaveChangesAsync commits whatever that context
        /// is tracking at the time of the call.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly ITimezoneHelper _timezoneHelper;

        public NotificationRepo(DatabaseContext context, ITimezoneHelper timezoneHelper)
        {
            _context = context;
            _timezoneHelper = timezoneHelper;
        }

        /// <summary>
        /// Adds the entity and saves at once; the same instance is returned, with any
        /// store-generated key filled in by EF Core after the save.
        /// </summary>
        public async Task<Notification> CreateNotificationAsync(Notification notification)
        {
            _context.Notifications.Add(notification);
            await _context.SaveChangesAsync();
            return notification;
        }

        /// <summary>
        /// PageNo is zero-based: page 0 skips nothing, and HasPrevious is true only for PageNo
        /// above 0.
        /// </summary>
        public async Task<GetNotificationsResponseDto> GetUserNotificationsAsync(GetNotificationsRequestDto request, int userId)
        {
            // Get user workspaces
            var userWorkspaceIds = await _context.UserWorkspaces
                .Where(uw => uw.UserId == userId)
                .Select(uw => uw.WorkspaceId)
                .ToListAsync();

            // A user in no workspace can match no notification, so an empty page is built without
            // querying Notifications, echoing the requested page number and size.
            if (!userWorkspaceIds.Any())
            {
                return new GetNotificationsResponseDto
                {
                    Data = new List<NotificationDto>(),
                    TotalCount = 0,
                    TotalPages = 0,
                    CurrentPage = request.PageNo,
                    HasNext = false,
                    HasPrevious = false,
                    PageSize = request.PageSize,
                    TabCounts = new NotificationTabCountsDto()
                };
            }

            // Build base query
            var baseQuery = _context.Notifications
                .Where(n => n.UserId == userId && userWorkspaceIds.Contains(n.WorkspaceId))
                .Include(n => n.Document)
                .Include(n => n.Workspace)
                .AsQueryable();

            // Apply notification type filter
            if (request.NotificationType.HasValue)
            {
                // Each filter adds another Where, so all given filters must hold together; a null
                // filter adds nothing.
                baseQuery = baseQuery.Where(n => n.Type == request.NotificationType.Value);
            }

            // Apply date filters
            if (request.FromDate.HasValue)
            {
                // Both date bounds are inclusive and are compared with the stored CreatedAt as
                // given, with no timezone conversion of the request values.
                baseQuery = baseQuery.Where(n => n.CreatedAt >= request.FromDate.Value);
            }

            if (request.ToDate.HasValue)
            {
                baseQuery = baseQuery.Where(n => n.CreatedAt <= request.ToDate.Value);
            }

            // Apply read/unread filter
            var filteredQuery = baseQuery;
            // Any FilterBy value other than Read or Unread leaves both read and unread
            // notifications in the result.
            if (request.FilterBy == NotificationFilterType.Read)
            {
                filteredQuery = filteredQuery.Where(n => n.IsRead == true);
            }
            else if (request.FilterBy == NotificationFilterType.Unread)
            {
                filteredQuery = filteredQuery.Where(n => n.IsRead == false);
            }

            // Get total count
            var totalCount = await filteredQuery.CountAsync();

            // Apply pagination
            var skip = request.PageNo * request.PageSize;
            // The total is counted before Skip and Take so it covers every matching row, not just
            // this page; newest notifications come first.
            var notifications = await filteredQuery
                .OrderByDescending(n => n.CreatedAt)
                .Skip(skip)
                .Take(request.PageSize)
                .ToListAsync();

            // Calculate pagination info
            var totalPages = (int)Math.Ceiling((double)totalCount / request.PageSize);
            // Example: 45 matches, PageSize 20, PageNo 1 gives skip 20, TotalPages = ceil(2.25) =
            // 3, and HasNext true because 45 > 40; on PageNo 2, 45 > 60 is false.
            var hasNext = totalCount > skip + request.PageSize;
            var hasPrevious = request.PageNo > 0;

            // Map to DTOs with timezone conversion
            var userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
            var userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
            var userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

            // Document and Workspace are read with null-conditionals, so a notification with no
            // document gets a null DocumentName. CreatedAt stays as stored, and TimeAgo is
            // measured from the current UTC time.
            var data = notifications.Select(n => 
            {
                var localTimeCreatedAt = _timezoneHelper.ConvertToLocalTime(n.CreatedAt, userTimezone);
                return new NotificationDto
                {
                    Id = n.Id,
                    Type = n.Type,
                    Title = n.Title,
                    Message = n.Message,
                    DocumentId = n.DocumentId,
                    DocumentName = n.Document?.Title,
                    WorkspaceId = n.WorkspaceId,
                    WorkspaceName = n.Workspace?.Title,
                    IsRead = n.IsRead,
                    CreatedAt = n.CreatedAt, // Keep UTC for frontend
                    TimeAgo = FormatTimeAgo(DateTime.UtcNow - n.CreatedAt)
                };
            }).ToList();

            // Convert to format that matches email notification format, using local timezone preferences
            var formattedData = data.Select(n => 
            {
                return new 
                {
                    n.Id,
                    n.Type,
                    n.Title,
                    n.Message,
                    n.DocumentId,
                    DocumentName = n.DocumentName,
                    n.WorkspaceId,
                    WorkspaceName = n.WorkspaceName,
                    n.IsRead,
                    CreatedAt = n.CreatedAt,
                    n.TimeAgo,
                    // Formatted datetime fields matching email format
                    FormattedDateTime = _timezoneHelper.ConvertToLocalTime(n.CreatedAt, userTimezone).ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                    FormattedDate = _timezoneHelper.ConvertToLocalTime(n.CreatedAt, userTimezone).ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                    FormattedTime = _timezoneHelper.ConvertToLocalTime(n.CreatedAt, userTimezone).ToString(userTimeFormat)
                };
            }).ToList();

            // Calculate tab counts separately
            var tabCounts = new NotificationTabCountsDto
            {
                AllCount = await baseQuery.CountAsync(),
                DocumentsCount = await baseQuery.Where(n => n.DocumentId != null && n.Type != NotificationType.ChatMessage).CountAsync(),
                MessagesCount = await baseQuery.Where(n => n.Type == NotificationType.ChatMessage).CountAsync()
            };

            // The tab counts come from baseQuery, not filteredQuery, so they follow the type and
            // date filters but ignore the read/unread filter. Chat messages are counted under
            // Messages only, even when they carry a DocumentId.
            return new GetNotificationsResponseDto
            {
                Data = data,
                TotalCount = totalCount,
                TotalPages = totalPages,
                CurrentPage = request.PageNo,
                HasNext = hasNext,
                HasPrevious = hasPrevious,
                PageSize = request.PageSize,
                TabCounts = tabCounts
            };
        }

        /// <summary>
        /// Counts tabs with no type, date or read filter. These numbers can differ from the
        /// TabCounts of a filtered listing, but the Documents and Messages rules are the same.
        /// </summary>
        public async Task<NotificationTabCountsDto> GetTabCountsAsync(int userId)
        {
            // Get user workspaces
            var userWorkspaceIds = await _context.UserWorkspaces
                .Where(uw => uw.UserId == userId)
                .Select(uw => uw.WorkspaceId)
                .ToListAsync();

            // With no workspaces, all three counts keep the defaults of a new
            // NotificationTabCountsDto.
            if (!userWorkspaceIds.Any())
            {
                return new NotificationTabCountsDto();
            }

            // Base query for user's notifications
            var baseQuery = _context.Notifications
                .Where(n => n.UserId == userId && userWorkspaceIds.Contains(n.WorkspaceId));

            // Calculate tab counts using the same logic as filtering
            var tabCounts = new NotificationTabCountsDto
            {
                AllCount = await baseQuery.CountAsync(),
                DocumentsCount = await baseQuery.Where(n => n.DocumentId != null && n.Type != NotificationType.ChatMessage).CountAsync(),
                MessagesCount = await baseQuery.Where(n => n.Type == NotificationType.ChatMessage).CountAsync()
            };

            return tabCounts;
        }

        /// <summary>
        /// Only ids the user owns are updated; the others are skipped without error. Unlike the
        /// other queries, this one has no workspace check, and a repeated id still matches one row.
        /// </summary>
        public async Task<ResponseType> MarkAsReadAsync(List<int> notificationIds, int userId)
        {
            var notifications = await _context.Notifications
                .Where(n => notificationIds.Contains(n.Id) && n.UserId == userId)
                .ToListAsync();

            // A 404 is returned only when none of the given ids match; if some match, the rest are
            // ignored and 200 is returned.
            if (!notifications.Any())
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No notifications found to mark as read."
                };
            }

            foreach (var notification in notifications)
            {
                notification.IsRead = true;
                // Notifications that are already read are still updated, which refreshes their
                // UpdatedAt.
                notification.UpdatedAt = DateTime.UtcNow;
            }

            // A single save commits all the changes from the loop together.
            await _context.SaveChangesAsync();

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Notifications marked as read successfully."
            };
        }

        /// <summary>
        /// With no workspaces, Contains over the empty id list matches nothing, so no row changes
        /// and 200 is still returned.
        /// </summary>
        public async Task<ResponseType> MarkAllAsReadAsync(int userId)
        {
            // Get user workspaces
            var userWorkspaceIds = await _context.UserWorkspaces
                .Where(uw => uw.UserId == userId)
                .Select(uw => uw.WorkspaceId)
                .ToListAsync();

            // Only unread rows are loaded, so notifications that are already read keep their
            // UpdatedAt.
            var notifications = await _context.Notifications
                .Where(n => n.UserId == userId && !n.IsRead && userWorkspaceIds.Contains(n.WorkspaceId))
                .ToListAsync();

            foreach (var notification in notifications)
            {
                notification.IsRead = true;
                notification.UpdatedAt = DateTime.UtcNow;
            }

            await _context.SaveChangesAsync();

            return new ResponseType
            {
                StatusCode = 200,
                Message = "All notifications marked as read successfully."
            };
        }

        /// <summary>
        /// Uses the same owner-and-workspace scope as the listing, so the result matches the unread
        /// rows a listing with FilterBy Unread and no other filter would count.
        /// </summary>
        public async Task<int> GetUnreadCountAsync(int userId)
        {
            // Get user workspaces
            var userWorkspaceIds = await _context.UserWorkspaces
                .Where(uw => uw.UserId == userId)
                .Select(uw => uw.WorkspaceId)
                .ToListAsync();

            if (!userWorkspaceIds.Any())
            {
                return 0;
            }

            var count = await _context.Notifications
                .Where(n => n.UserId == userId && !n.IsRead && userWorkspaceIds.Contains(n.WorkspaceId))
                .CountAsync();

            return count;
        }

        public async Task<ResponseType> DeleteNotificationAsync(int notificationId, int userId)
        {
            // The UserId condition means a notification owned by another user is reported as not
            // found (404) rather than deleted.
            var notification = await _context.Notifications
                .FirstOrDefaultAsync(n => n.Id == notificationId && n.UserId == userId);

            if (notification == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "Notification not found."
                };
            }

            _context.Notifications.Remove(notification);
            await _context.SaveChangesAsync();

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Notification deleted successfully."
            };
        }

        /// <summary>
        /// The first unit whose total is below its limit is chosen, and the value is cut down to a
        /// whole number. Example: 90 seconds is not below 60 seconds but is 1.5 minutes, so it
        /// gives "1m ago"; 30 minutes gives "30m ago".
        /// </summary>
        private static string FormatTimeAgo(TimeSpan timeDifference)
        {
            if (timeDifference.TotalSeconds < 60)
                return $"{(int)timeDifference.TotalSeconds}s ago";
            if (timeDifference.TotalMinutes < 60)
                return $"{(int)timeDifference.TotalMinutes}m ago";
            if (timeDifference.TotalHours < 24)
                return $"{(int)timeDifference.TotalHours}h ago";
            
            // Anything of 24 hours or more is shown in whole days, so 47 hours becomes "1d ago".
            return $"{(int)timeDifference.TotalDays}d ago";
        }
    }
}
