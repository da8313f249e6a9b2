/*
 * Gathers a user's recent activity into a list of titled groups for display. One method reads the
 * user's timezone and date/time format preferences once, then runs three independent queries:
 * documents the user created, chat groups the user took part in, and selected activity-log
 * entries. Each query is loaded from the database first and then reshaped in memory, where the
 * per-user formatting and timezone conversion are applied. The groups are returned in a fixed
 * order, and the last one is added only when it has entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using AutoMapper;
using Amazon.S3;
using Amazon.S3.Model;
using e_signature_dotnet.src.DTO.Documents;
using e_signature_dotnet.src.DTO.DocumentCorrection;
using e_signature_dotnet.src.DTO.AssigneeDto;
using e_signature_dotnet.src.Services.Permissions;
using ActivityLogType = e_signature_dotnet.Utils.ActivityLogType;
using e_signature_dotnet.Configurations.Enums;
using System.Text.Json;
using System.Security.Cryptography;
using e_signature_dotnet.Models;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        /// <summary>
        /// Returns two or three groups, each an object with a title and a content list. In order
        /// they are in-progress documents, chats, and completed activity, the last only when
        /// non-empty. Every date string is built from the date and time formats read at the top.
        /// </summary>
        public async Task<List<object>> GetRecentActivities(int userId, string? timezone)
        {
            // A missing user does not fail the call. Every preference falls back to a default, so
            // an unknown id gets UTC with "YYYY-MM-DD" and "HH:mm:ss".
            var usr = await _context.User.FirstOrDefaultAsync(x => x.Id == userId);
            var userTimezone = usr?.Timezone ?? "UTC";
            var userDateFormat = usr?.DateFormat ?? "YYYY-MM-DD";
            var userTimeFormat = usr?.TimeFormat ?? "HH:mm:ss";

            var group = new List<dynamic>
            {
                new {
                    // The group holds every document whose CreatedBy is this user, newest first,
                    // with no status filter applied. The database query is materialised with
                    // ToListAsync before the second Select. The in-memory projection then calls
                    // the timezone helper, which runs per item rather than in SQL.
                    title = _localizer.GetTranslation("IN_PROGRESS"),
                    content = (await _context.Document
                        .Include(x => x.Creator)
                        .Include(x => x.CreatedBy)
                        .Include(x => x.UpdatedBy)
                        .AsNoTracking()
                        .Where(q => q.CreatedBy.Id == userId)
                        .OrderByDescending(x => x.CreatedAt)
                        .Select(item => new {
                            documentId = item.Id,
                            documentTitle = item.Title,
                            date = item.CreatedAt,
                            creator = item.CreatedBy,
                            CreatorName = $"{item.CreatedBy.FirstName} {item.CreatedBy.LastName}",
                            CreatorEmail = item.CreatedBy.Email,
                            CreatedAt = item.CreatedAt,
                            workspace = new { name = item.Workspace.Name, id = item.WorkspaceId },
                            initiator = item.Creator,
                            InitiatorName = $"{item.CreatedBy.FirstName} {item.CreatedBy.LastName}",
                            InitiatorEmail = item.CreatedBy.Email,
                            assignees = item.Assignees.Select(b => $"{b.User.FirstName} {b.User.LastName}").ToList(),
                            UpdatedByName = $"{item.UpdatedBy.FirstName} {item.UpdatedBy.LastName}",
                            UpdatedAt = item.UpdatedAt,
                            UpdatedDate = item.UpdatedAt
                        })
                        .ToListAsync())
                        .Select(item =>
                        {
                            // `date` is the stored CreatedAt without timezone conversion, so
                            // FormattedDate, FormattedDateOnly and FormattedTime show the raw
                            // value. The Local/Created fields use `createdLocal` instead. The date
                            // pattern goes through ConvertToDotNetDateFormat, while the time
                            // pattern is passed to ToString as-is. The default "HH:mm:ss" already
                            // works as a .NET custom pattern.
                            var date = item.date;
                            var createdLocal = _timezoneHelper.ConvertToLocalTime(item.CreatedAt, userTimezone);
                            // UpdatedAt is nullable. When it has no value, LocalUpdatedAt,
                            // UpdatedDateOnly and UpdatedTime are null rather than formatted.
                            // These three fields are not timezone converted either.
                            var updatedDate = item.UpdatedDate;
                            return new {
                                item.documentId,
                                item.documentTitle,
                                item.date,
                                item.creator,
                                item.CreatorName,
                                item.CreatorEmail,
                                item.CreatedAt,
                                item.workspace,
                                item.initiator,
                                item.InitiatorName,
                                item.InitiatorEmail,
                                item.assignees,
                                item.UpdatedByName,
                                item.UpdatedAt,
                                item.UpdatedDate,
                                FormattedDate = date.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                                FormattedDateOnly = date.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                                FormattedTime = date.ToString(userTimeFormat),
                                LocalCreatedAt = createdLocal.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                                CreatedDate = createdLocal.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                                CreatedTime = createdLocal.ToString(userTimeFormat),
                                LocalUpdatedAt = updatedDate.HasValue ? updatedDate.Value.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat) : null,
                                UpdatedDateOnly = updatedDate.HasValue ? updatedDate.Value.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)) : null,
                                UpdatedTime = updatedDate.HasValue ? updatedDate.Value.ToString(userTimeFormat) : null
                            };
                        })
                        .ToList()
                }
            };

            // A chat group qualifies if any of its messages was sent by the user or names the user
            // as assignee. Each message's sender is loaded so the projections below can read names
            // and emails.
            var c = await _context.ChatGroup
                .Include(x => x.User)
                .Include(x => x.Document)
                .Include(x => x.Messages)
                    .ThenInclude(msg => msg.User)
                .Include(x => x.Assignee)
                .Where(q => q.Messages.Any(a => a.UserId == userId || a.AssigneeId == userId))
                .ToListAsync();

            // The first projection builds `members` with all messages of the chat. `isMe` is true
            // only when the user is the sender; being the assignee does not count. It also
            // computes `message`, the newest message by CreatedAt. Its sender fields are
            // null-guarded, and its time is formatted from the raw CreatedAt without timezone
            // conversion. The second Select copies the chat fields and turns `members` into
            // `Messages`.
            var chats = c.Select(chat => new
            {
                id = chat.Id,
                documentTitle = chat.Document.Title,
                documentId = chat.Document.Id,
                workspaceId = chat.WorkspaceId,
                creator = chat.User.Id,
                CreatorName = $"{chat.User.FirstName} {chat.User.LastName}",
                CreatorEmail = chat.User.Email,
                CreatedAt = chat.CreatedAt,
                members = chat.Messages.Select(msg => new {
                    Id = msg.Id,
                    TextMessage = msg.TextMessage,
                    MessageType = msg.MessageType,
                    UserId = msg.UserId,
                    AssigneeId = msg.AssigneeId,
                    CreatedAt = msg.CreatedAt,
                    CreatedAtOriginal = msg.CreatedAt, // Keep original for timezone conversion
                    isMe = (msg.UserId == userId),
                    User = new {Id = msg.User.Id, FirstName = msg.User.FirstName, LastName = msg.User.LastName, Email = msg.User.Email },
                    Assignee = msg.Assignee != null ? new { Id = msg.Assignee.Id, FirstName = msg.Assignee.FirstName, LastName = msg.Assignee.LastName, Email = msg.Assignee.Email } : null
                }).ToList(),
                message = chat.Messages.OrderByDescending(s => s.CreatedAt)
                    .Select(cq => new
                    {
                        id = cq.Id,
                        message = cq.TextMessage,
                        user = new { Id = (cq.User != null ? cq.User.Id : (int?)null), FirstName = (cq.User != null ? cq.User.FirstName : null), LastName = (cq.User != null ? cq.User.LastName : null), Email = (cq.User != null ? cq.User.Email : null) },
                        userTime = FormatDateTimeByFormat(cq.CreatedAt.ToDateTime(), userDateFormat, userTimeFormat)
                    })
                    .FirstOrDefault()
            }).Select(chatItem => new
            {
                id = chatItem.id,
                documentTitle = chatItem.documentTitle,
                documentId = chatItem.documentId,
                workspaceId = chatItem.workspaceId,
                creator = chatItem.creator,
                CreatorName = chatItem.CreatorName,
                CreatorEmail = chatItem.CreatorEmail,
                CreatedAt = chatItem.CreatedAt,
                Messages = chatItem.members.Select(msg =>
                {
                    // Each message time is converted to the user's timezone and then formatted
                    // three ways. CreatedAt is still passed through unconverted for callers that
                    // need the stored value.
                    var localTime = _timezoneHelper.ConvertToLocalTime(msg.CreatedAtOriginal, userTimezone);
                    return new
                    {
                        Id = msg.Id,
                        TextMessage = msg.TextMessage,
                        MessageType = msg.MessageType,
                        UserId = msg.UserId,
                        AssigneeId = msg.AssigneeId,
                        CreatedAt = msg.CreatedAt,
                        isMe = msg.isMe,
                        User = msg.User,
                        Assignee = msg.Assignee,
                        LocalCreatedAt = localTime.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                        CreatedDate = localTime.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                        CreatedTime = localTime.ToString(userTimeFormat)
                    };
                }).ToList()
            }).ToList();

            // The chats group is added even when the list is empty. Its title is a fixed literal
            // rather than a localized string.
            group.Add(new { title = "Chats", content = chats });

            // The query keeps the user's log entries of three kinds: FINISHED, REJECTED, or
            // UPDATED with an empty DocumentStatus and at least one UpdatedUsers row.
            // `primaryChangeType` is the change type of the earliest UpdatedUsers row. The label
            // becomes "CORRECTION" only when DocumentStatus is null. An UPDATED entry with status
            // "" passes the filter but keeps its own type. For example, two updates created at
            // 10:00 and 09:00 give the 09:00 row's change type and an updatedCount of 2.
            var log = await _context.ActivityLog
                .Include(x => x.User)
                .Include(x => x.Document)
                .Include(x => x.Template)
                .Include(x => x.UpdatedUsers)
                    .ThenInclude(u => u.UpdatedBy)
                .Where(x => x.User.Id == userId)
                .OrderByDescending(x => x.CreatedAt)
                .Where(x =>
                    x.Type == ActivityLogType.FINISHED ||
                    x.Type == ActivityLogType.REJECTED ||
                    (x.Type == ActivityLogType.UPDATED &&
                     string.IsNullOrEmpty(x.DocumentStatus) &&
                     x.UpdatedUsers.Count > 0))
                .Select(item => new
                {
                    id = item.Id,
                    documentId = item.Document.Id,
                    documentTitle = item.Document.DocumentTitle,
                    name = item.User.FirstName + " " + item.User.LastName,
                    createdAt = item.CreatedAt,
                    rejectionNote = item.RejectionNote,
                    primaryChangeType = item.UpdatedUsers
                        .OrderBy(d => d.CreatedAt)
                        .Select(d => d.ChangeType)
                        .FirstOrDefault(),
                    updatedCount = item.UpdatedUsers.Count,
                    type = item.DocumentStatus == null && item.Type == ActivityLogType.UPDATED ? "CORRECTION" : item.Type,
                    updatedBy = item.UpdatedUsers
                        .Select(d => new
                        {
                            name = $"{d.UpdatedBy.FirstName} {d.UpdatedBy.LastName}",
                            updatedAt = d.CreatedAt,
                            updatedDate = FormatDateStringByFormat(d.CreatedAt.ToString(), userDateFormat),
                            updatedDateTime = FormatDateTimeByFormat(d.CreatedAt.ToDateTime(), userDateFormat, userTimeFormat),
                            changeType = d.ChangeType
                        })
                        .ToList()
                })
                .ToListAsync();

            // The log rows are reshaped for the client: the type becomes `event` and the document
            // id and title are nested under `document`. `hasCorrections` is always true for
            // UPDATED entries because of the filter above. It can be false for FINISHED or
            // REJECTED entries that have no update rows.
            var validActivityLog = log.Select(item => new
            {
                id = item.id,
                createdAt = item.createdAt,
                rejectionNote = item.rejectionNote,
                primaryChangeType = item.primaryChangeType,
                updatedCount = item.updatedCount,
                @event = item.type,
                document = new { id = item.documentId, title = item.documentTitle },
                initiator = item.name,
                updatedBy = item.updatedBy,
                hasCorrections = item.updatedCount > 0
            }).ToList();

            // The completed group is appended only when at least one log entry matched. The result
            // therefore has two groups when there are none and three otherwise.
            if (validActivityLog.Any())
            {
                group.Add(new { title = _localizer.GetTranslation("COMPLETED"), content = validActivityLog });
            }

            // The group order seen by callers is fixed: in-progress documents, then chats, then
            // completed activity when present.
            return group;
        }
    }
}
