/*
 * Serves the per-document public chat for assignees, who are identified by email and document id.
 * Reading chats resolves the document and the assignee, then chooses a time cutoff. It projects
 * the document's group with the messages from that cutoff onward, marks the other participants'
 * messages as read, and adds display-ready date and time strings. Sending resolves the same
 * document and assignee, creates the document's group on first use, and stores the message in it.
 * Both methods report outcomes through ResponseType status codes and turn any exception into a 500
 * carrying the exception text.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.DTO.PublicChatDto;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.Repositories.PublicChat
{
    public class PublicChatRepo : IPublicChatRepo
    {
        /// <summary>
        /// Database context shared by both methods. GetAllChats saves read flags through it, and
        /// SendChat saves groups and messages through it.
        /// </summary>
        private readonly DatabaseContext _dbContext;
        private readonly IJwtToken _jwtToken;
        /// <summary>
        /// Supplies the requesting side's timezone, date and time formats, and the conversions used
        /// to build the formatted strings in GetAllChats.
        /// </summary>
        private readonly ITimezoneHelper _timezoneHelper;

        public PublicChatRepo(DatabaseContext dbContext,
                             IJwtToken jwtToken,
                             ITimezoneHelper timezoneHelper)
        {
            _dbContext = dbContext;
            _jwtToken = jwtToken;
            _timezoneHelper = timezoneHelper;
        }

        /// <summary>
        /// Returns 404 when the document, the assignee (matched on both email and document id) or
        /// the document's group is missing. Otherwise it returns 200 with the group's Id, Title and
        /// filtered messages. Before building the response, it also sets IsRead on every message in
        /// the group not sent by this assignee and saves.
        /// </summary>
        public async Task<ResponseType> GetAllChats(GetChatDto getChatDto)
        {
            try
            {
                // Workspace and Organization are loaded here because the organization's id and
                // owner id feed the timezone lookup further down. Without these includes, those
                // navigations would not be populated.
                var document = await _dbContext.Documents
                    .Include(d => d.Workspace)
                    .ThenInclude(w => w.Organization)
                    .FirstOrDefaultAsync(d => d.Id == getChatDto.DocumentId);

                if (document == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such document found with the provided id."
                    };
                }

                var assignee = await _dbContext.Assignees
                    .FirstOrDefaultAsync(a => a.Email == getChatDto.Email && a.DocumentId == getChatDto.DocumentId);

                if (assignee == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such user found with the provided id against the particular document."
                    };
                }

                // Ascending order with FirstOrDefault yields this assignee's earliest message in
                // the document's groups, not the latest. Its timestamp becomes the cutoff, so
                // messages older than the assignee's first message are left out.
                DateTime filterTime;
                var lastMessage = await _dbContext.Messages
                    .Include(m => m.Group)
                        .ThenInclude(g => g.Document)
                    .Where(m => m.Group.DocumentId == document.Id)
                    .Where(m => m.AssigneeId == assignee.Id)
                    .OrderBy(m => m.CreatedAt)
                    .FirstOrDefaultAsync();

                // If this assignee has no prior message, the cutoff is the current moment, so only
                // messages stamped at or after it pass the filter.
                if (lastMessage == null)
                {
                    filterTime = DateTime.UtcNow;
                }
                else
                {
                    filterTime = lastMessage.CreatedAt;
                }

                // For simultaneous sending, the cutoff is replaced whatever the earlier result
                // was. It becomes exactly 365 days before now, so a message from 300 days ago is
                // shown and one from 400 days ago is not.
                if (document.SendingOption == SendingOptions.Simultaneous)
                {
                    filterTime = DateTime.UtcNow.AddDays(-365);
                }

                var organizationId = document.Workspace.Organization.Id;
                var userId = document.Workspace.Organization.UserId;

                var user = await _dbContext.Users
                    .FirstOrDefaultAsync(user => user.Id == userId);

                // Two timezone sources are used. This one, looked up from the organization owner
                // and organization, renders the short CreatedAt string inside the query. The
                // injected helper's values, with fixed fallbacks when they are null, drive the
                // extra formatted fields built after the query.
                var timezone = await TimezoneHelper.GetTimezone(userId, organizationId, _dbContext);
                var userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                var userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                var userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                // Only the first group the query returns for the document is used. isMe compares
                // the request email with the assignee's email when the message has an assignee,
                // and otherwise with the sending user's email. The nested User object always
                // carries isMe false.
                var groupChat = await _dbContext.Groups
                    .Where(g => g.DocumentId == document.Id)
                    .Include(gm => gm.Messages)
                    .ThenInclude(gm => gm.Assignee)
                    .Select(c => new
                    {
                        c.Id,
                        c.Title,
                        Messages = c.Messages
                            .Where(cm => cm.CreatedAt >= filterTime)
                            .Select(cm => new
                            {
                                cm.Id,
                                cm.TextMessage,
                                cm.MessageType,
                                cm.IsRead,
                                cm.UserId,
                                cm.AssigneeId,
                                isMe = cm.Assignee != null ? cm.Assignee.Email == getChatDto.Email : cm.User.Email == getChatDto.Email,
                                CreatedAtOriginal = cm.CreatedAt,
                                CreatedAt = TimezoneHelper.ConvertToLocalTime(cm.CreatedAt, timezone).ToString("hh:mm tt"),
                                User = cm.User != null ? new
                                {
                                    Id = cm.User.Id,
                                    Email = cm.User.Email,
                                    FirstName = cm.User.FirstName,
                                    LastName = cm.User.LastName,
                                    isMe = false
                                } : null,
                                Assignee = cm.Assignee != null ? new
                                {
                                    Id = cm.Assignee.Id,
                                    Email = cm.Assignee.Email,
                                    FirstName = cm.Assignee.FirstName,
                                    LastName = cm.Assignee.LastName,
                                    isMe = cm.Assignee.Email == getChatDto.Email
                                } : null
                            })
                    })
                    .FirstOrDefaultAsync();

                // SendChat creates the group when the first message is sent, so until then this
                // path answers 404.
                if (groupChat == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No chat found!"
                    };
                }

                // Every message in the group that this assignee did not send is loaded with
                // tracking and flagged as read. The projection above was already materialized, so
                // the IsRead values in this response are those from before this update.
                var messages = await _dbContext.Messages
                    .Where(m => m.GroupId == groupChat.Id)
                    .Where(m => m.AssigneeId != assignee.Id)
                    .ToListAsync();

                if (messages.Count > 0)
                {
                    foreach (var msg in messages)
                    {
                        msg.IsRead = true;
                    }
                }

                // Runs even when nothing was flagged; in that case there are no modified messages
                // to write.
                await _dbContext.SaveChangesAsync();

                if (groupChat != null && groupChat.Messages != null)
                {
                    // Each message keeps its original fields and gains three strings built from
                    // CreatedAtOriginal converted into the user timezone. DateTimeFormat joins the
                    // converted date pattern and the time pattern with a space, while DateFormat
                    // and TimeFormat each use one pattern alone. With the fallbacks, the date
                    // pattern comes from converting "MMM DD, YYYY" and the time pattern is "h:mm
                    // tt".
                    var updatedMessages = groupChat.Messages.Select(msg =>
                    {
                        var formattedTime = _timezoneHelper.ConvertToLocalTime(msg.CreatedAtOriginal, userTimezone);
                        return new
                        {
                            msg.Id,
                            msg.TextMessage,
                            msg.MessageType,
                            msg.IsRead,
                            msg.UserId,
                            msg.AssigneeId,
                            msg.isMe,
                            msg.CreatedAt,
                            msg.User,
                            msg.Assignee,
                            DateTimeFormat = formattedTime.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                            DateFormat = formattedTime.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                            TimeFormat = formattedTime.ToString(userTimeFormat),
                        };
                    }).ToList();

                    var updatedGroupChat = new
                    {
                        groupChat.Id,
                        groupChat.Title,
                        Messages = updatedMessages
                    };

                    return new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Chats retrieved successfully.",
                        Data = updatedGroupChat
                    };
                }

                // Returns the projection unchanged, without the added format fields.
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Chats retrieved successfully.",
                    Data = groupChat
                };
            }
            catch (Exception ex)
            {
                // Any failure, including a database error while saving the read flags, becomes a
                // 500 whose message is the exception text.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Returns 404 when the document, or the assignee for that email and document, is missing.
        /// Otherwise it stores the text as a message from the assignee and returns 200 with no
        /// data.
        /// </summary>
        public async Task<ResponseType> SendChat(SendChatDto sendChatDto)
        {
            try
            {
                // FindAsync looks up by primary key and loads no navigations; only the document's
                // Id and Title are used below.
                var document = await _dbContext.Documents
                    .FindAsync(sendChatDto.DocumentId);

                if (document == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such document found with the provided id."
                    };
                }

                var assignee = await _dbContext.Assignees
                    .FirstOrDefaultAsync(a => a.Email == sendChatDto.Email && a.DocumentId == sendChatDto.DocumentId);

                if (assignee == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such user found with the provided id against the particular document."
                    };
                }

                var group = await _dbContext.Groups.FirstOrDefaultAsync(g => g.DocumentId == document.Id);

                // The message goes to the first group found for the document, and a group is
                // created only when none exists.
                if (group == null)
                {
                    var documentWithWorkspace = await _dbContext.Documents
                        .Include(dw => dw.Workspace)
                        .ThenInclude(dw => dw.Organization)
                        .ThenInclude(dw => dw.User)
                        .Where(d => d.Id == sendChatDto.DocumentId)
                        .FirstOrDefaultAsync();
                    
                    // The group title appends " - Group" to the document title, so a document
                    // titled "Lease" gets the group "Lease - Group".
                    var newGroup = new Models.Group
                    {
                        Title = document.Title + " - Group",
                        Status = true,
                        DocumentId = document.Id
                    };

                    _dbContext.Groups.Add(newGroup);
                    // Saved at once so the database-generated newGroup.Id is available for the
                    // message's GroupId.
                    await _dbContext.SaveChangesAsync();

                    var message = new Message
                    {
                        TextMessage = sendChatDto.TextMessage,
                        AssigneeId = assignee.Id,
                        GroupId = newGroup.Id
                    };

                    _dbContext.Messages.Add(message);
                }
                else
                {
                    var message = new Message
                    {
                        TextMessage = sendChatDto.TextMessage,
                        AssigneeId = assignee.Id,
                        GroupId = group.Id
                    };

                    _dbContext.Messages.Add(message);
                }

                // One save writes the message in both branches. In the new-group branch this is
                // the second save, so a failure here leaves the new group stored without the
                // message.
                await _dbContext.SaveChangesAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Message send successfully."
                };
            } catch (Exception ex)
            {
                // Exceptions become a 500 with the exception text, as in GetAllChats.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
            }
        }
    }
}
