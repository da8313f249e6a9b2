/*
 * Paging, filtering and read-marking bodies for a user's notifications. GetNotificationsRequestDto
 * picks a page and optional type and date filters. GetNotificationsResponseDto returns that page
 * as NotificationDto items with paging figures and per-tab counts, while NotificationCountDto
 * carries the unread total alone.
 */
using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.src.DTO.Notifications
{
    public class GetNotificationsRequestDto
    {
        /// <summary>
        /// Zero-based.
        /// </summary>
        public int PageNo { get; set; }
        /// <summary>
        /// Defaults to 10 when the request leaves it out; no lower or upper bound is set on it
        /// here.
        /// </summary>
        public int PageSize { get; set; } = 10;
        /// <summary>
        /// A null type gives no type filter, and FromDate and ToDate are likewise optional.
        /// </summary>
        public NotificationType? NotificationType { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public NotificationFilterType FilterBy { get; set; }
    }

    public class MarkAsReadRequestDto
    {
        /// <summary>
        /// Starts empty, so an omitted list binds to no ids rather than null.
        /// </summary>
        public List<int> NotificationIds { get; set; } = new();
    }

    public class GetNotificationsResponseDto
    {
        public List<NotificationDto> Data { get; set; } = new();
        public int TotalCount { get; set; }
        public int TotalPages { get; set; }
        public int CurrentPage { get; set; }
        public bool HasNext { get; set; }
        public bool HasPrevious { get; set; }
        public int PageSize { get; set; }
        public NotificationTabCountsDto TabCounts { get; set; }
    }

    public class NotificationDto
    {
        public int Id { get; set; }
        public NotificationType Type { get; set; }
        public string? Title { get; set; }
        public string? Message { get; set; }
        public int? DocumentId { get; set; }
        public string? DocumentName { get; set; }
        public int WorkspaceId { get; set; }
        public string? WorkspaceName { get; set; }
        public bool IsRead { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// A display string sent alongside CreatedAt.
        /// </summary>
        public string? TimeAgo { get; set; }
    }

    public class NotificationTabCountsDto
    {
        public int AllCount { get; set; }
        public int DocumentsCount { get; set; }
        public int MessagesCount { get; set; }
    }

    public class NotificationCountDto
    {
        public int UnreadCount { get; set; }
    }
}
