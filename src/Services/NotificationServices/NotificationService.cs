/*
 * Wraps the notification repository in ResponseType results for the API layer. The list method
 * reshapes each repository row into an anonymous object with dates formatted in the user's
 * timezone and preferred formats from ITimezoneHelper. It passes paging fields and tab counts
 * through unchanged. The count, mark-read and delete methods forward to the repository and return
 * its response. Any exception becomes a 500 carrying only the exception's own message.
 */
using e_signature_dotnet.src.DTO.Notifications;
using e_signature_dotnet.src.Repositories.NotificationRepos;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Services.NotificationServices
{
    public class NotificationService: INotificationService
    {
        private readonly INotificationRepo _notificationRepo;
        private readonly ITimezoneHelper _timezoneHelper;

        public NotificationService(INotificationRepo notificationRepo, ITimezoneHelper timezoneHelper)
        {
            _notificationRepo = notificationRepo;
            _timezoneHelper = timezoneHelper;
        }

        /// <summary>
        /// userId scopes the query in the repository. The paging and filter options in request are
        /// passed through without being inspected here.
        /// </summary>
        public async Task<ResponseType> GetNotificationsAsync(GetNotificationsRequestDto request, int userId)
        {
            try
            {
                var result = await _notificationRepo.GetUserNotificationsAsync(request, userId);

                // Each preference falls back to a fixed default when the helper returns null: Los
                // Angeles time, "MMM DD, YYYY" dates and "h:mm tt" times.
                var userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                var userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                // Only the date format goes through ConvertToDotNetDateFormat below; the time
                // format is handed to ToString as is, so "h:mm tt" turns a local 14:05 into "2:05
                // PM" in an English culture.
                var userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                var filteredData = result.Data.Select(n => {
                    // Each row's CreatedAt is converted to local time separately; the unconverted
                    // CreatedAt is still returned alongside the formatted strings.
                    var localTime = _timezoneHelper.ConvertToLocalTime(n.CreatedAt, userTimezone);
                    return new
                    {
                        n.Id,
                        n.Type,
                        n.Title,
                        n.Message,
                        n.DocumentId,
                        n.DocumentName,
                        n.WorkspaceId,
                        n.WorkspaceName,
                        n.IsRead,
                        n.CreatedAt,
                        n.TimeAgo,
                        // Provide the formatted time so the UI can use it if needed
                        FormattedDate = localTime.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                        FormattedDateOnly = localTime.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                        FormattedTimeOnly = localTime.ToString(userTimeFormat)
                    };
                }).ToList();

                // The reshaped list is nested as Data inside the response's Data, next to the
                // paging fields.
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Notifications retrieved successfully.",
                    Data = new
                    {
                        Data = filteredData,
                        result.TotalCount,
                        result.TotalPages,
                        result.CurrentPage,
                        result.HasNext,
                        result.HasPrevious,
                        result.PageSize,
                        result.TabCounts
                    }
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// The count comes straight from the repository and is wrapped in NotificationCountDto.
        /// </summary>
        public async Task<ResponseType> GetUnreadCountAsync(int userId)
        {
            try
            {
                var count = await _notificationRepo.GetUnreadCountAsync(userId);

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Unread count retrieved successfully.",
                    Data = new NotificationCountDto { UnreadCount = count }
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// A null or empty id list is rejected with 400 before the repository is called. Otherwise
        /// the ids and the userId both go to the repository, whose response is returned unchanged.
        /// </summary>
        public async Task<ResponseType> MarkAsReadAsync(MarkAsReadRequestDto request, int userId)
        {
            try
            {
                if (request.NotificationIds == null || !request.NotificationIds.Any())
                {
                    return new ResponseType
                    {
                        StatusCode = 400,
                        Message = "Notification IDs are required."
                    };
                }

                var result = await _notificationRepo.MarkAsReadAsync(request.NotificationIds, userId);

                return result;
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseType> MarkAllAsReadAsync(int userId)
        {
            try
            {
                // The repository's response, status and message included, is returned as is.
                var result = await _notificationRepo.MarkAllAsReadAsync(userId);

                return result;
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        public async Task<ResponseType> DeleteNotificationAsync(int notificationId, int userId)
        {
            try
            {
                // Passes userId along with the id, and returns the repository's response
                // unchanged.
                var result = await _notificationRepo.DeleteNotificationAsync(notificationId, userId);

                return result;
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }
    }
}
