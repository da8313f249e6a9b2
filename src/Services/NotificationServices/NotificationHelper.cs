/*
 * Creates per-user notification rows for a workspace and pushes them live over SignalR. Both
 * public methods collect the distinct user ids linked to the workspace and build one Notification
 * per user. They save all of them in one SaveChangesAsync and only then call
 * SendRealTimeNotificationsAsync, so the pushed payloads carry database-generated ids. Document
 * notifications go to every workspace member, with a title and default message chosen by
 * notification type; chat notifications skip the sender. Failures are logged and swallowed, so
 * callers never see an exception, and a push failure does not undo rows already saved.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.SignalRChatHub;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.NotificationServices
{
    public class NotificationHelper
    {
        private readonly DatabaseContext _context;
        private readonly IHubContext<NotificationHub> _hubContext;
        private readonly ILogger<NotificationHelper> _logger;

        public NotificationHelper(DatabaseContext context, IHubContext<NotificationHub> hubContext, ILogger<NotificationHelper> logger)
        {
            _context = context;
            _hubContext = hubContext;
            _logger = logger;
        }

        /// <summary>
        /// An empty documentTitle is looked up from the document, and an empty message is replaced
        /// by the default text for the type, so callers may pass only ids and a type.
        /// </summary>
        public async Task CreateDocumentNotificationAsync(int documentId, int workspaceId, NotificationType notificationType, string documentTitle, string? message = null)
        {
            try
            {
                // Distinct keeps a user with several UserWorkspaces rows for the same workspace
                // from getting duplicate notifications.
                var workspaceUserIds = await _context.UserWorkspaces
                    .Where(uw => uw.WorkspaceId == workspaceId)
                    .Select(uw => uw.UserId)
                    .Distinct()
                    .ToListAsync();

                // With no members, nothing is looked up or saved; only a warning is logged.
                if (!workspaceUserIds.Any())
                {
                    _logger.LogWarning("No users found for workspace {WorkspaceId}", workspaceId);
                    return;
                }

                if (string.IsNullOrEmpty(documentTitle))
                {
                    var doc = await _context.Documents.FindAsync(documentId);
                    // Falls back to "Document" when the id matches no row, so titles never end
                    // with an empty name.
                    documentTitle = doc?.Title ?? "Document";
                }

                if (string.IsNullOrEmpty(message))
                {
                    message = GetDefaultMessage(notificationType, documentTitle);
                }

                // Example: DocumentCompleted with title "Lease" gives every member the title
                // "Document Completed: Lease" and, without a custom message, the text "The
                // document \"Lease\" has been completed."
                var notifications = workspaceUserIds.Select(userId => new Notification
                {
                    Type = notificationType,
                    Title = GetNotificationTitle(notificationType, documentTitle),
                    Message = message,
                    DocumentId = documentId,
                    UserId = userId,
                    WorkspaceId = workspaceId,
                    IsRead = false,
                    CreatedAt = DateTime.UtcNow
                }).ToList();

                _context.Notifications.AddRange(notifications);
                // Saving before the push fills in each Notification.Id and makes the unread counts
                // sent in the push include these new rows.
                await _context.SaveChangesAsync();

                await SendRealTimeNotificationsAsync(notifications);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating document notification for document {DocumentId}", documentId);
            }
        }

        /// <summary>
        /// The title is fixed as "New Message" and the text is built as "sender: text". The
        /// sender's own id is filtered out, so they are not notified of their own message.
        /// </summary>
        public async Task CreateChatNotificationAsync(int documentId, int workspaceId, int senderId, string senderName, string messageText)
        {
            try
            {
                var workspaceUserIds = await _context.UserWorkspaces
                    .Where(uw => uw.WorkspaceId == workspaceId && uw.UserId != senderId)
                    .Select(uw => uw.UserId)
                    .Distinct()
                    .ToListAsync();

                // Returns silently, without logging, when the sender is the only member or the
                // workspace has none.
                if (!workspaceUserIds.Any())
                {
                    return;
                }

                var doc = await _context.Documents.FindAsync(documentId);
                var documentTitle = doc?.Title ?? "Document";

                var notifications = workspaceUserIds.Select(userId => new Notification
                {
                    Type = NotificationType.ChatMessage,
                    Title = "New Message",
                    Message = $"{senderName}: {messageText}",
                    DocumentId = documentId,
                    UserId = userId,
                    WorkspaceId = workspaceId,
                    IsRead = false,
                    CreatedAt = DateTime.UtcNow
                }).ToList();

                _context.Notifications.AddRange(notifications);
                await _context.SaveChangesAsync();

                await SendRealTimeNotificationsAsync(notifications);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error creating chat notification for document {DocumentId}", documentId);
            }
        }

        /// <summary>
        /// For each notification, sends the payload to the group named "user-&lt;UserId&gt;" and
        /// then a fresh unread count for that user. This costs one count query per notification. A
        /// failure stops the remaining sends in the batch but is logged here and does not reach the
        /// calling method.
        /// </summary>
        private async Task SendRealTimeNotificationsAsync(List<Notification> notifications)
        {
            try
            {
                foreach (var notification in notifications)
                {
                    // The payload sends type as the enum name rather than its numeric value;
                    // clients listen for the "ReceiveNotification" method name.
                    await _hubContext.Clients.Group($"user-{notification.UserId}").SendAsync("ReceiveNotification", new
                    {
                        id = notification.Id,
                        type = notification.Type.ToString(),
                        title = notification.Title,
                        message = notification.Message,
                        documentId = notification.DocumentId,
                        workspaceId = notification.WorkspaceId,
                        isRead = notification.IsRead,
                        createdAt = notification.CreatedAt
                    });

                    // Because the user ids in a batch are distinct, each user gets one count, and
                    // it already includes the notification just saved.
                    var unreadCount = await _context.Notifications
                        .Where(n => n.UserId == notification.UserId && !n.IsRead)
                        .CountAsync();

                    await _hubContext.Clients.Group($"user-{notification.UserId}")
                        .SendAsync("UnreadCountUpdated", unreadCount);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error sending real-time notifications");
            }
        }

        /// <summary>
        /// Unlisted types, including ChatMessage, fall to the generic "Notification: &lt;title&gt;"
        /// form. A new NotificationType without a case here uses that form without any error.
        /// </summary>
        private static string GetNotificationTitle(NotificationType type, string documentTitle)
        {
            return type switch
            {
                NotificationType.DocumentCompleted => $"Document Completed: {documentTitle}",
                NotificationType.DocumentCancelled => $"Document Cancelled: {documentTitle}",
                NotificationType.DocumentExpired => $"Document Expired: {documentTitle}",
                NotificationType.DocumentViewed => $"Document Viewed: {documentTitle}",
                NotificationType.DocumentDeclined => $"Document Declined: {documentTitle}",
                NotificationType.DocumentFinalized => $"Document Finalized: {documentTitle}",
                NotificationType.DocumentSent => $"Document Sent: {documentTitle}",
                NotificationType.DocumentAssigned => $"Document Assigned: {documentTitle}",
                NotificationType.DocumentRenewalRequest => $"Document Renewal Request: {documentTitle}",
                NotificationType.DocumentSentForRevision => $"Document Sent for Revision: {documentTitle}",
                NotificationType.CommentAdded => $"Comment Added: {documentTitle}",
                NotificationType.DocumentInitiated => $"Document Initiated: {documentTitle}",
                _ => $"Notification: {documentTitle}"
            };
        }

        /// <summary>
        /// Mirrors the cases of GetNotificationTitle, so both switches should gain a case together.
        /// DocumentAssigned is the one message addressed to the reader.
        /// </summary>
        private static string GetDefaultMessage(NotificationType type, string documentTitle)
        {
            return type switch
            {
                NotificationType.DocumentCompleted => $"The document \"{documentTitle}\" has been completed.",
                NotificationType.DocumentCancelled => $"The document \"{documentTitle}\" has been cancelled.",
                NotificationType.DocumentExpired => $"The document \"{documentTitle}\" has expired.",
                NotificationType.DocumentViewed => $"The document \"{documentTitle}\" has been viewed.",
                NotificationType.DocumentDeclined => $"The document \"{documentTitle}\" has been declined.",
                NotificationType.DocumentFinalized => $"The document \"{documentTitle}\" has been finalized.",
                NotificationType.DocumentSent => $"The document \"{documentTitle}\" has been sent.",
                NotificationType.DocumentAssigned => $"You have been assigned the document \"{documentTitle}\".",
                NotificationType.DocumentRenewalRequest => $"The document \"{documentTitle}\" requires renewal.",
                NotificationType.DocumentSentForRevision => $"The document \"{documentTitle}\" has been sent for revision.",
                NotificationType.CommentAdded => $"A comment has been added to the document \"{documentTitle}\".",
                NotificationType.DocumentInitiated => $"The document \"{documentTitle}\" has been initiated and sent for signing.",
                _ => $"Update for document \"{documentTitle}\"."
            };
        }
    }
}
