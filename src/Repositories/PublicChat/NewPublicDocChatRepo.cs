/*
 * Handles chat on a document for assignees who are identified by email and document id. Each
 * public method first finds the assignee row that matches both values, then only reaches chats
 * where that assignee has a participant row. Listing returns those chats with unread counts.
 * Fetching one chat first marks other people's unread messages as read and saves, then reads the
 * chat again and formats its timestamps. Sending saves a message and then starts a notification on
 * a background task with its own DI scope. Each method catches its own exceptions and reports 200,
 * 404 or 500 through a ResponseType instead of throwing.
 */
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.DTO;
using e_signature_dotnet.Models;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using e_signature_dotnet.src.Services.NotificationServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using AutoMapper;

namespace e_signature_dotnet.Repositories.PublicChat
{
    /// <summary>
    /// Repository for public chat functionality for document recipients/assignees
    /// </summary>
    public class NewPublicDocChatRepo : INewPublicDocChatRepo
    {
        private readonly DatabaseContext _context;
        /// <summary>
        /// Used only to resolve IServiceScopeFactory, so the background notification task gets its
        /// services from a scope it creates rather than from the instances injected here.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<NewPublicDocChatRepo> _logger;
        private readonly ITimezoneHelper _timezoneHelper;
        private readonly IJwtToken _jwtToken;

        public NewPublicDocChatRepo(DatabaseContext context, IServiceProvider serviceProvider, 
            ILogger<NewPublicDocChatRepo>? logger = null,
            ITimezoneHelper? timezoneHelper = null,
            IJwtToken? jwtToken = null)
        {
            _context = context;
            _serviceProvider = serviceProvider;
            // The null-forgiving operators only silence warnings, so these three fields can still
            // hold null. GetAllChatAsync checks the timezone helper and token service before use,
            // and the notification task checks the logger.
            _logger = logger!;
            _timezoneHelper = timezoneHelper!;
            _jwtToken = jwtToken!;
        }

        /// <summary>
        /// List public document group chats for assignees based on their email and document ID
        /// </summary>
        public async Task<ResponseType> ListPublicDocGroupAsync(int documentId, string email)
        {
            ResponseType response = new ResponseType();
            try
            {
                // Matches on email and document together, so the same email is a different
                // assignee on each document; if several rows match, the first one is used. Only
                // Id, email and names are loaded, and this object is returned as AssigneeDetails.
                var currentAssignee = await _context.Assignees.Where(query => query.Email == email && query.DocumentId == documentId).Select(query => new { 
                    query.Id, query.Email, query.FirstName, query.LastName
                }).FirstOrDefaultAsync();
                if (currentAssignee == null)
                {
                    response.StatusCode = 404;
                    response.Message = "No assignee found for the requested chat.";
                    return response;
                }

                // The filtered Include loads only the current assignee's own participant row (with
                // its Assignee) into each chat. The DocChatParticipants returned below therefore
                // hold that single row, not the full member list.
                var chats = await _context.DocChats.Where(query => query.DocumentId == documentId).Where(query => query.DocChatParticipants.Any(participant => participant.AssigneeId == currentAssignee.Id)).Include(query => query.DocChatParticipants.Where(participant => participant.AssigneeId == currentAssignee.Id)).ThenInclude(participant => participant.Assignee).ToListAsync();
                // An assignee with no chats gets a 404 rather than a 200 with an empty list.
                if (chats.Count == 0)
                {
                    response.StatusCode = 404;
                    response.Message = "No chats/group found for the requested document.";
                    return response;
                }

                // Get user's timezone preferences
                string userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                // The date pattern is passed through ConvertToDotNetDateFormat before each use,
                // while the time pattern goes straight to ToString as a .NET pattern; for 14:05,
                // "h:mm tt" yields "2:05 PM" under an English culture.
                string userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                string userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                // Map chats to DTOs with timezone formatting
                var chatDtos = chats.Select(chat =>
                {
                    var createdAtLocal = _timezoneHelper.ConvertToLocalTime(chat.CreatedAt, userTimezone);
                    var updatedAtLocal = _timezoneHelper.ConvertToLocalTime(chat.UpdatedAt, userTimezone);
                    
                    // Runs as a separate synchronous query for each chat while the list is built,
                    // so ten chats cost ten count queries. It counts unread messages whose
                    // SenderId is not this assignee's id.
                    int unreadCount = _context.DocChatMessages.Where(msg => msg.DocChatId == chat.Id && msg.IsRead == false && msg.SenderId != currentAssignee.Id).Count();
                    // The combined fields join the converted date pattern and the time pattern
                    // with one space. The raw UTC CreatedAt and UpdatedAt are kept alongside the
                    // formatted strings.
                    var chatDto = new
                    {
                        chat.Id,
                        chat.Title,
                        chat.ChatType,
                        chat.DocumentId,
                        chat.CreatedAt,
                        chat.UpdatedAt,
                        CreatedAtFormatted = createdAtLocal.ToString($"{_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)} {userTimeFormat}"),
                        CreatedDate = createdAtLocal.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                        CreatedTime = createdAtLocal.ToString(userTimeFormat),
                        UpdatedAtFormatted = updatedAtLocal.ToString($"{_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)} {userTimeFormat}"),
                        UpdatedDate = updatedAtLocal.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                        UpdatedTime = updatedAtLocal.ToString(userTimeFormat),
                        DocChatParticipants = chat.DocChatParticipants
                    };
                    return new
                    {
                        Chat = chatDto,
                        UnreadMessageCount = unreadCount
                    };
                }).ToList();

                response.StatusCode = 200;
                response.Message = "Doc chats fetched successfully!";
                // Chats pairs each chat with its unread count; AssigneeDetails lets the caller
                // tell its own messages apart by SenderId.
                response.Data = new { Chats = chatDtos, AssigneeDetails = currentAssignee };
                return response;
            }
            catch (Exception ex)
            {
                // Any failure, including a null timezone helper, is reported as 500 with the
                // exception's message as the response text.
                response.StatusCode = 500;
                response.Message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Get a chat sidebar for public assignee view including all chat messages
        /// </summary>
        public async Task<ResponseType> GetAllChatAsync(int documentId, int groupId, string email)
        {
            ResponseType response = new ResponseType();
            try
            {
                // The full entity is loaded here; only its Id is used in the queries that follow.
                var currentAssignee = await _context.Assignees.Where(query => query.Email == email && query.DocumentId == documentId).FirstOrDefaultAsync();
                if (currentAssignee == null)
                {
                    response.StatusCode = 404;
                    response.Message = "No assignee found for the requested chat.";
                    return response;
                }

                // Mark all unread messages in this chat as read when fetching all messages
                var chatWithUnreadMessages = await _context.DocChats
                    .Include(query => query.DocChatMessages.Where(msg => msg.IsRead == false && msg.SenderId != currentAssignee.Id))
                    .Where(query => query.Id == groupId && query.DocumentId == documentId && query.DocChatParticipants.Any(participant => participant.AssigneeId == currentAssignee.Id))
                    .Where(query => query.DocChatMessages.Any(msg => msg.IsRead == false && msg.SenderId != currentAssignee.Id))
                    .FirstOrDefaultAsync();

                // If chat has unread messages, mark them as read
                if (chatWithUnreadMessages != null)
                {
                    // The filtered Include loads only unread messages not sent by this assignee,
                    // so the loop touches nothing else. The second Where makes the query return
                    // null when there are none, which skips the save entirely.
                    foreach (var message in chatWithUnreadMessages.DocChatMessages)
                    {
                        message.IsRead = true;
                        _context.DocChatMessages.Update(message);
                    }
                    // Saved before the chat is read again below, so the returned messages already
                    // show IsRead as true for the ones just marked.
                    await _context.SaveChangesAsync();
                }

                // The Select projection decides what is loaded, so every message and every
                // participant of the chat is returned, unlike the single-row listing. The int
                // casts expect each participant row to have AssigneeId and DocumentId set.
                var groups = await _context.DocChats.Include(query => query.DocChatMessages).Include(query => query.DocChatParticipants).ThenInclude(query => query.Assignee).Where(query => query.Id == groupId && query.DocumentId == documentId && query.DocChatParticipants.Any(participant => participant.AssigneeId == currentAssignee.Id)).Select(query => new DocChatCustomDto()
                {
                    Id = query.Id,
                    Title = query.Title,
                    ChatType = (int) query.ChatType,
                    CreatedAt = query.CreatedAt,
                    DocumentId = query.DocumentId,
                    UpdatedAt = query.UpdatedAt,
                    DocChatMessages = query.DocChatMessages.Select(query => new DocChatCustomMessageDto()
                    {
                        Id = query.Id,
                        DocChatId = query.DocChatId,
                        IsRead = query.IsRead,
                        MessageText = query.MessageText,
                        SenderId = query.SenderId,
                        SentFrom = query.SentFrom,
                        CreatedAt = query.CreatedAt,
                        UpdatedAt = query.UpdatedAt
                    }).ToList(),
                    DocChatParticipants = query.DocChatParticipants.Select(query => new DocChatCustomParticipantDto()
                    {
                        Id = query.Id,
                        AssigneeId = (int)query.AssigneeId,
                        DocChatId = query.DocChatId,
                        DocumentId = (int)query.DocumentId,
                        CreatedAt = query.CreatedAt,
                        UpdatedAt = query.UpdatedAt,
                        Assignee = new AssigneeCustomDto()
                        {
                            Id = query.Assignee.Id,
                            FirstName = query.Assignee.FirstName,
                            LastName = query.Assignee.LastName,
                            Email = query.Assignee.Email
                        }
                    }).ToList()
                }).FirstOrDefaultAsync();

                // A wrong group id, a chat on another document and a chat without this assignee as
                // participant all produce this same 404.
                if (groups == null)
                {
                    response.StatusCode = 404;
                    response.Message = "No such doc chat found on the server!";
                    return response;
                }
                // Ordering happens in memory after the projection, so messages run oldest first in
                // both response shapes.
                groups.DocChatMessages = groups.DocChatMessages.OrderBy(query => query.CreatedAt).ToList();
                foreach (var msg in groups.DocChatMessages)
                {
                    // Sender names are not looked up; callers tell senders apart with SenderId and
                    // SentFrom.
                    msg.SenderName = "";
                }

                // Format DocChat timestamps
                if (_timezoneHelper != null && _jwtToken != null)
                {
                    // This branch runs only when both the timezone helper and the token service
                    // were injected, although only the helper is used inside it. Otherwise the
                    // unformatted DocChatCustomDto is returned below, also with status 200.
                    string userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                    string userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                    string userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                    var createdAtLocal = _timezoneHelper.ConvertToLocalTime(groups.CreatedAt, userTimezone);
                    var updatedAtLocal = _timezoneHelper.ConvertToLocalTime(groups.UpdatedAt, userTimezone);

                    // Builds a new anonymous shape in which the chat, each message and each
                    // participant carry six formatted strings (full, date, time, for both created
                    // and updated) next to the raw UTC values.
                    var formattedGroup = new
                    {
                        groups.Id,
                        groups.Title,
                        groups.ChatType,
                        groups.DocumentId,
                        groups.CreatedAt,
                        groups.UpdatedAt,
                        CreatedAtFormatted = createdAtLocal.ToString($"{_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)} {userTimeFormat}"),
                        CreatedDate = createdAtLocal.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                        CreatedTime = createdAtLocal.ToString(userTimeFormat),
                        UpdatedAtFormatted = updatedAtLocal.ToString($"{_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)} {userTimeFormat}"),
                        UpdatedDate = updatedAtLocal.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                        UpdatedTime = updatedAtLocal.ToString(userTimeFormat),
                        DocChatMessages = groups.DocChatMessages.Select(msg =>
                        {
                            // Each message is converted with the same zone and patterns as the
                            // chat, so all times in one response share one zone.
                            var msgCreatedAtLocal = _timezoneHelper.ConvertToLocalTime(msg.CreatedAt, userTimezone);
                            var msgUpdatedAtLocal = _timezoneHelper.ConvertToLocalTime(msg.UpdatedAt, userTimezone);
                            return new
                            {
                                msg.Id,
                                msg.DocChatId,
                                msg.IsRead,
                                msg.MessageText,
                                msg.SenderId,
                                msg.SentFrom,
                                msg.SenderName,
                                msg.CreatedAt,
                                msg.UpdatedAt,
                                CreatedAtFormatted = msgCreatedAtLocal.ToString($"{_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)} {userTimeFormat}"),
                                CreatedDate = msgCreatedAtLocal.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                                CreatedTime = msgCreatedAtLocal.ToString(userTimeFormat),
                                UpdatedAtFormatted = msgUpdatedAtLocal.ToString($"{_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)} {userTimeFormat}"),
                                UpdatedDate = msgUpdatedAtLocal.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                                UpdatedTime = msgUpdatedAtLocal.ToString(userTimeFormat)
                            };
                        }).ToList(),
                        DocChatParticipants = groups.DocChatParticipants.Select(participant =>
                        {
                            // Participant Assignee is passed through as the AssigneeCustomDto
                            // built in the projection, holding only id, names and email.
                            var partCreatedAtLocal = _timezoneHelper.ConvertToLocalTime(participant.CreatedAt, userTimezone);
                            var partUpdatedAtLocal = _timezoneHelper.ConvertToLocalTime(participant.UpdatedAt, userTimezone);
                            return new
                            {
                                participant.Id,
                                participant.AssigneeId,
                                participant.DocChatId,
                                participant.DocumentId,
                                participant.Assignee,
                                participant.CreatedAt,
                                participant.UpdatedAt,
                                CreatedAtFormatted = partCreatedAtLocal.ToString($"{_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)} {userTimeFormat}"),
                                CreatedDate = partCreatedAtLocal.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                                CreatedTime = partCreatedAtLocal.ToString(userTimeFormat),
                                UpdatedAtFormatted = partUpdatedAtLocal.ToString($"{_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)} {userTimeFormat}"),
                                UpdatedDate = partUpdatedAtLocal.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                                UpdatedTime = partUpdatedAtLocal.ToString(userTimeFormat)
                            };
                        }).ToList()
                    };

                    response.StatusCode = 200;
                    response.Message = "Doc chat fetched successfully with all the messages!";
                    response.Data = formattedGroup;
                    return response;
                }

                // Reached only when a dependency is missing; the payload is the DocChatCustomDto
                // with raw timestamps and no formatted fields.
                response.StatusCode = 200;
                response.Message = "Doc chat fetched successfully with all the messages!";
                response.Data = groups;
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Send a public chat message on a document chat as an assignee member
        /// </summary>
        public async Task<ResponseType> SendPublicDocChatAsync(PublicDocChatSendRequest dto)
        {
            ResponseType response = new ResponseType();
            try
            {
                // The full assignee row is loaded because its id, names and email are all used
                // below.
                var currentAssignee = await _context.Assignees.Where(query => query.Email == dto.Email && query.DocumentId == dto.DocumentId).FirstOrDefaultAsync();
                if (currentAssignee == null)
                {
                    response.StatusCode = 404;
                    response.Message = "No assignee found for the requested chat.";
                    return response;
                }
                // The chat must match the group id, belong to the requested document and list this
                // assignee as a participant; otherwise the message is not stored.
                var chat = await _context.DocChats.Where(dc => dc.DocumentId == dto.DocumentId && dc.Id == dto.GroupId && dc.DocChatParticipants.Any(participant => participant.AssigneeId == currentAssignee.Id)).FirstOrDefaultAsync();
                if (chat == null)
                {
                    response.StatusCode = 404;
                    response.Message = "No such chat exists on the server!";
                    return response;
                }

                // Create new message
                var newMessage = new DocChatMessage()
                {
                    DocChatId = chat.Id,
                    SenderId = currentAssignee.Id,
                    MessageText = dto.Text,
                    SentFrom = "assignee",
                    CreatedAt = DateTime.UtcNow,
                    UpdatedAt = DateTime.UtcNow
                };

                _context.DocChatMessages.Add(newMessage);
                // Saving here, before the response is built, gives newMessage.Id the key the store
                // assigned.
                await _context.SaveChangesAsync();

                // Format timestamps
                string userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                string userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                string userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                // Only the creation time is formatted, because a new message's UpdatedAt is set to
                // the same moment.
                var messageCreatedAtLocal = _timezoneHelper.ConvertToLocalTime(newMessage.CreatedAt, userTimezone);

                // Return only the new message data
                var formattedMessage = new
                {
                    newMessage.Id,
                    newMessage.MessageText,
                    newMessage.CreatedAt,
                    CreatedAtFormatted = messageCreatedAtLocal.ToString($"{_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)} {userTimeFormat}"),
                    CreatedDate = messageCreatedAtLocal.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                    CreatedTime = messageCreatedAtLocal.ToString(userTimeFormat)
                };

                // The response is filled now but returned only after the lookups below. An
                // exception in those lookups reaches the outer catch and turns this into a 500
                // even though the message is already saved.
                response.StatusCode = 200;
                response.Message = "Message sent successfully!";
                response.Data = formattedMessage;

                // Get the document to find the workspace
                var document = await _context.Documents.FindAsync(dto.DocumentId);

                // Find the user ID by email (assignee email might match user email)
                int senderUserId = 0;
                // senderUserId stays 0 when the document is missing, the assignee has no email, or
                // no user has that email.
                if (document != null && !string.IsNullOrEmpty(currentAssignee.Email))
                {
                    var user = await _context.Users
                        .Where(u => u.Email == currentAssignee.Email)
                        .FirstOrDefaultAsync();
                    if (user != null)
                    {
                        senderUserId = user.Id;
                    }
                }

                // Get workspace ID from document
                int workspaceId = document?.WorkspaceId ?? 0;

                // Get assignee name for notification
                string senderName = currentAssignee.FirstName + " " + currentAssignee.LastName;
                // Copied into locals so the background lambda captures plain values instead of the
                // request DTO.
                string messageText = dto.Text;
                int documentId = dto.DocumentId;

                // Create notification for all participants in the chat
                var scopeFactory = _serviceProvider.GetRequiredService<IServiceScopeFactory>();
                // Not awaited: the method returns without waiting for the notification, and any
                // exception inside is caught and logged instead of reaching the caller.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // The scope is disposed when the lambda ends, so the NotificationHelper
                        // and anything it resolves live only for this one notification.
                        using var scope = scopeFactory.CreateScope();
                        // GetService returns null when NotificationHelper is not registered, and
                        // the notification is then skipped without any log.
                        var notificationHelper = scope.ServiceProvider.GetService<NotificationHelper>();
                        // With no document, or a workspace id of 0, no notification is created,
                        // even though the message itself was saved.
                        if (notificationHelper != null && document != null && workspaceId > 0)
                        {
                            await notificationHelper.CreateChatNotificationAsync(
                                documentId,
                                workspaceId,
                                senderUserId,
                                senderName,
                                messageText
                            );
                        }
                    }
                    catch (Exception ex)
                    {
                        // Log but don't fail the request
                        if (_logger != null)
                        {
                            // Logged as a warning only when a logger was injected; otherwise the
                            // failure leaves no trace.
                            _logger.LogWarning(ex, "Failed to create notification for public chat message on document {DocumentId}", documentId);
                        }
                    }
                });

                // Returns the 200 response prepared above while the notification task may still be
                // running.
                return response;
            }
            catch (Exception ex)
            {
                // Errors before the message was saved leave nothing stored. Errors after it, such
                // as in the document or user lookup, report 500 although the message already
                // exists.
                response.StatusCode = 500;
                response.Message = ex.Message;
                return response;
            }
        }
    }
}
