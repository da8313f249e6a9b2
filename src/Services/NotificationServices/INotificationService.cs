/*
 * User notification operations, each returning ResponseType; they parallel INotificationRepo's,
 * though marking read takes a request DTO rather than an id list, and no method creates
 * notifications.
 */
using e_signature_dotnet.src.DTO.Notifications;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Services.NotificationServices
{
    public interface INotificationService
    {
        Task<ResponseType> GetNotificationsAsync(GetNotificationsRequestDto request, int userId);
        Task<ResponseType> GetUnreadCountAsync(int userId);
        Task<ResponseType> MarkAsReadAsync(MarkAsReadRequestDto request, int userId);
        Task<ResponseType> MarkAllAsReadAsync(int userId);
        Task<ResponseType> DeleteNotificationAsync(int notificationId, int userId);
    }
}
