/*
 * Notification storage contract: creation takes only the entity, while every other method also
 * takes the user id. Reads return data directly, and updates and deletes return a ResponseType.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Notifications;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Repositories.NotificationRepos
{
    public interface INotificationRepo
    {
        Task<Notification> CreateNotificationAsync(Notification notification);
        Task<GetNotificationsResponseDto> GetUserNotificationsAsync(GetNotificationsRequestDto request, int userId);
        Task<NotificationTabCountsDto> GetTabCountsAsync(int userId);
        /// <summary>
        /// Marks a batch of ids in one call, unlike the single-id delete below.
        /// </summary>
        Task<ResponseType> MarkAsReadAsync(List<int> notificationIds, int userId);
        Task<ResponseType> MarkAllAsReadAsync(int userId);
        Task<int> GetUnreadCountAsync(int userId);
        Task<ResponseType> DeleteNotificationAsync(int notificationId, int userId);
    }
}
