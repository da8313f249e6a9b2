/*
 * Returns the chat for one document and marks the other participants' messages in it as read. The
 * caller must be the document's creator or a member of its workspace; otherwise the result is 403,
 * and a missing document gives 404. Message times are converted into the timezone that
 * TimezoneHelper.GetTimezone returns for the user and their active organization, then formatted
 * with the user's date and time settings. The read flags are saved before the response is built,
 * so a later call finds those messages already read. Any exception becomes a 500 carrying its
 * message.
 */
using Microsoft.AspNetCore.Mvc;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Models;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Configurations.Enums;
using Google.Cloud.Storage.V1;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Reflection.Metadata;
using static Google.Apis.Requests.BatchRequest;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {

        public async Task<ResponseType> GetChatById(int documentId)
        {
            try
            {
                ///////--> Fetching the user.id from jwt token
                int userId;
                userId = _jwtToken.ExtractUserId();

                var document = await _dbContext.Documents
                .FindAsync(documentId);


                // FindAsync returns null when no row has this key, so the 404 comes before any
                // access check.
                if (document == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "No document found with the provided id." };
                }

                // Because && short-circuits, the membership query runs only for non-creators, and
                // a creator needs no workspace row.
                if (document.CreatorId != userId && !await _dbContext.UserWorkspaces.AnyAsync(uw => uw.UserId == userId && uw.WorkspaceId == document.WorkspaceId))
                {
                    return new ResponseType { StatusCode = 403, Message = "Access denied." };
                }


                var user = await _dbContext.Users
                .Where(user => user.Id == userId)
                .FirstOrDefaultAsync();



                // If no user row matches, user is null and reading ActiveOrganizationId throws, so
                // the catch turns that case into a 500.
                string timezone = await TimezoneHelper.GetTimezone(userId, user.ActiveOrganizationId, _dbContext);

                string? userTimezone = _timezoneHelper.GetTimezone();
                string? userDateFormat = _timezoneHelper.GetDateFormat();
                string? userTimeFormat = _timezoneHelper.GetTimeFormat();

                if (userTimezone == null)
                    userTimezone = "America/Los_Angeles";

                if (userDateFormat == null)
                    userDateFormat = "MMM DD, YYYY";
                // The default goes through ConvertToDotNetDateFormat like a stored value, while
                // the time format is used as is.
                userDateFormat = _timezoneHelper.ConvertToDotNetDateFormat(userDateFormat);

                if (userTimeFormat == null)
                    userTimeFormat = "h:mm tt";


                // Newly added code for chat group read functionality
                // Including Document with Groups , Messages, Assignee
                var chats = await _dbContext.Groups
                .Where(g => g.DocumentId == document.Id)
                .Include(g => g.Messages)
                .ThenInclude(gm => gm.Assignee)
                .Select(c => new
                {
                    c.Id,
                    c.Title,
                    Messages = c.Messages
                   .Select(cm => new
                   {
                       cm.Id,
                       cm.TextMessage,
                       cm.MessageType,
                       cm.UserId,
                       cm.AssigneeId,
                       cm.CreatedAt,
                       CreatedAtOriginal = TimezoneHelper.ConvertToLocalTime(cm.CreatedAt, timezone).ToString("hh:mm tt"),
                       isMe = cm.UserId == userId,
                       User = cm.User != null ? new { cm.User.Id, cm.User.Email, cm.User.FirstName, cm.User.LastName, isMe = true } : null,
                       Assignee = cm.Assignee != null ? new { cm.Assignee.Id, cm.Assignee.Email, cm.Assignee.FirstName, cm.Assignee.LastName, isMe = false } : null
                   })
                })
                 .FirstOrDefaultAsync();



                // The group query ends in FirstOrDefaultAsync with no ordering, so only one group
                // per document is read, and this is null when the document has none.
                if (chats == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "No chats found!" };
                }

                // fetching messages which are not belongs to the user
                List<Message> messages = await _dbContext.Messages
                   .Where(m => m.GroupId == chats.Id && m.UserId != userId)
                   .ToListAsync();

                // Marking all messages as read which are not sent by the user itslef
                if (messages.Count > 0)
                {
                    // These entities are tracked by the context, so setting IsRead here is enough
                    // for SaveChangesAsync to write it.
                    foreach (Message message in messages)
                    {
                        message.IsRead = true;
                    }
                }

                // When every message was sent by the caller, nothing was changed and this save
                // writes nothing.
                await _dbContext.SaveChangesAsync();


                if (chats != null && chats.Messages != null)
                {
                    // This replaces the fixed "hh:mm tt" time from the query with the user's time
                    // format and adds a separate date string. For example, a message at 14:05
                    // local time shows as "2:05 PM" with the default "h:mm tt", where the query's
                    // format gave "02:05 PM".
                    var formattedMessages = chats.Messages.Select(_ => new
                    {
                        _.Id,
                        _.TextMessage,
                        _.MessageType,
                        _.UserId,
                        _.AssigneeId,
                        _.isMe,
                        _.CreatedAt,
                        CreatedAtOriginal = TimezoneHelper.ConvertToLocalTime(_.CreatedAt, timezone).ToString(userTimeFormat),
                        CreatedAtDate = TimezoneHelper.ConvertToLocalTime(_.CreatedAt, timezone).ToString(userDateFormat),
                        User = _.User != null ? new { _.User.Id, _.User.Email, _.User.FirstName, _.User.LastName, isMe = true } : null,
                        Assignee = _.Assignee != null ? new { _.Assignee.Id, _.Assignee.Email, _.Assignee.FirstName, _.Assignee.LastName, isMe = false } : null
                    })
                    .ToList();
                    var data = new { chats.Id, chats.Title, Messages = formattedMessages };

                    return new ResponseType { StatusCode = 200, Message = "Chats fetched successfully.", Data = data };
                }

                // This line is reached only when Messages is null, and it returns the projection
                // without the reformatted times.
                return new ResponseType { StatusCode = 200, Message = "Chats fetched successfully.", Data = chats };
            }
            catch (Exception error)
            {
                return new ResponseType { StatusCode = 500, Message = error.Message };
            }
        }
    }
}
