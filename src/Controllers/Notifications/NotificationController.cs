/*
 * Serves the signed-in user's notifications over HTTP: listing them, counting unread ones, marking
 * one or all as read, and deleting one. Every action follows the same path. It reads the "Uid"
 * claim from the authenticated principal and parses it as an integer. It then passes that ID, with
 * any request data, to INotificationService and returns the service's StatusCode as the HTTP
 * status, with the whole result as the body. The user ID always comes from the claims, never from
 * the body or route. A missing or non-numeric claim yields 400 before the service is called, and
 * any exception along the way becomes 500 carrying the exception's message.
 */
using e_signature_dotnet.src.DTO.Notifications;
using e_signature_dotnet.src.Services.NotificationServices;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Controllers.Notifications
{
    /// <summary>
    /// Every route sits under api/notifications and requires an authenticated caller, so User is
    /// populated by the time these actions run.
    /// </summary>
    [ApiController]
    [Route("api/notifications")]
    [Authorize]
    public class NotificationController : ControllerBase
    {
        private readonly INotificationService _notificationService;

        public NotificationController(INotificationService notificationService)
        {
            _notificationService = notificationService;
        }

        /// <summary>
        /// Uses POST so that GetNotificationsRequestDto can travel in the body, while the caller's
        /// ID is added separately from the claim.
        /// </summary>
        [HttpPost("get-all")]
        public async Task<object> GetNotifications([FromBody] GetNotificationsRequestDto request)
        {
            try
            {
                var uidClaim = User.FindFirst("Uid");
                // The null check short-circuits before .Value is read on a missing claim, and
                // TryParse rejects values such as "abc" or one past int.MaxValue, so userId is
                // used only after it has parsed.
                if (uidClaim == null || !int.TryParse(uidClaim.Value, out int userId))
                {
                    return StatusCode(400, new ResponseType { StatusCode = 400, Message = "Unable to extract user ID from claims" });
                }
                var result = await _notificationService.GetNotificationsAsync(request, userId);
                // The service decides the status; a result whose StatusCode is 404, for example,
                // goes out as HTTP 404 with that same object as the body.
                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                // Catches anything thrown by claim handling or the service and reports it as 500,
                // passing ex.Message to the client.
                return StatusCode(500, new ResponseType { StatusCode = 500, Message = ex.Message });
            }
        }

        [HttpGet("unread-count")]
        public async Task<object> GetUnreadCount()
        {
            try
            {
                var uidClaim = User.FindFirst("Uid");
                if (uidClaim == null || !int.TryParse(uidClaim.Value, out int userId))
                {
                    return StatusCode(400, new ResponseType { StatusCode = 400, Message = "Unable to extract user ID from claims" });
                }
                var result = await _notificationService.GetUnreadCountAsync(userId);
                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ResponseType { StatusCode = 500, Message = ex.Message });
            }
        }

        [HttpPut("mark-as-read")]
        public async Task<object> MarkAsRead([FromBody] MarkAsReadRequestDto request)
        {
            try
            {
                var uidClaim = User.FindFirst("Uid");
                if (uidClaim == null || !int.TryParse(uidClaim.Value, out int userId))
                {
                    return StatusCode(400, new ResponseType { StatusCode = 400, Message = "Unable to extract user ID from claims" });
                }
                var result = await _notificationService.MarkAsReadAsync(request, userId);
                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ResponseType { StatusCode = 500, Message = ex.Message });
            }
        }

        [HttpPut("mark-all-as-read")]
        public async Task<object> MarkAllAsRead()
        {
            try
            {
                var uidClaim = User.FindFirst("Uid");
                if (uidClaim == null || !int.TryParse(uidClaim.Value, out int userId))
                {
                    return StatusCode(400, new ResponseType { StatusCode = 400, Message = "Unable to extract user ID from claims" });
                }
                var result = await _notificationService.MarkAllAsReadAsync(userId);
                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ResponseType { StatusCode = 500, Message = ex.Message });
            }
        }

        /// <summary>
        /// The notification ID comes from the route, so DELETE api/notifications/42 gives id 42; a
        /// non-integer segment fails model binding and is rejected with 400 before this method
        /// runs.
        /// </summary>
        [HttpDelete("{id}")]
        public async Task<object> DeleteNotification(int id)
        {
            try
            {
                var uidClaim = User.FindFirst("Uid");
                if (uidClaim == null || !int.TryParse(uidClaim.Value, out int userId))
                {
                    return StatusCode(400, new ResponseType { StatusCode = 400, Message = "Unable to extract user ID from claims" });
                }
                var result = await _notificationService.DeleteNotificationAsync(id, userId);
                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ResponseType { StatusCode = 500, Message = ex.Message });
            }
        }
    }
}
