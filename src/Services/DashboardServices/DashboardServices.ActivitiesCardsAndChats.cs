/*
 * Builds three dashboard responses, each wrapped in a ResponseType that carries an HTTP-style
 * status code. GetActivities finds the signed-in user's selected workspace and loads its documents
 * with their activities. It converts each activity time to the user's time zone and groups the
 * entries by local calendar date. UpdateCardIndexing copies new index values onto an
 * organization's card records, matched by id. GetDashBoardChats flattens the chat messages of
 * every document in a given workspace into one newest-first list. The activity and chat methods
 * take the user id from the JWT, and the activity path also uses _timezoneHelper for zone and
 * date-format lookups.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.DashboardDto;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;
using System.Data;
using e_signature_dotnet.Configurations.Enums;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using Hangfire.States;
using e_signature_dotnet.Services.DashboardServices;


namespace e_signature_dotnet.src.Services.DashboardServices
{
    public partial class DashboardServices : IDashboardServices
    {
        /// <summary>
        /// Returns 404 in four cases: no workspace is marked selected for the user, the workspace
        /// row is missing, the workspace has no documents, or none of its documents has an
        /// activity. Otherwise it returns 200 with a list of date groups.
        /// </summary>
        public async Task<ResponseType> GetActivities()
        {
            var userId = _jwtToken.ExtractUserId();
            var currentActiveWorkspace = await _context.UserWorkspaces
                .Where(w => w.UserId == userId && w.IsSelected == true)
                .FirstOrDefaultAsync();


            if (currentActiveWorkspace == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No active workscpace found.",
                };
            }


            // Documents are included newest-created first. The outer loop, and so the order in
            // which dates enter the dictionary, follows document creation rather than activity
            // time, and activities are sorted only within each document.
            var workspaces = await _context.Workspaces.Where(w => w.Id == currentActiveWorkspace.WorkspaceId)
                                                 .Include(w => w.Documents.OrderByDescending(d => d.CreatedAt))
                                                    .ThenInclude(d => d.Activities)
                                                 .FirstOrDefaultAsync();

            if (workspaces == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No activities found.",
                };
            }

            if (workspaces.Documents.Count == 0)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No activities found.",
                };
            }


            // Keys are local midnight values taken from localCreatedAt.Date, so two activities on
            // the same local day share a bucket even when their UTC dates differ.
            var ActivityDictionary = new Dictionary<DateTime, List<ViewAllRecentActivities>>();

            foreach (var document in workspaces.Documents)
            {
                if (document.Activities.Count > 0)
                {
                    foreach (var activity in document.Activities.OrderByDescending(x => x.CreatedAt))
                    {
                        // The zone and the format are read again for every activity, and a default
                        // is used for either one when the helper returns null.
                        var activityTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                        var activityDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";

                        var localCreatedAt = _timezoneHelper.ConvertToLocalTime(activity.CreatedAt, activityTimezone);
                        var formattedActivityDate = localCreatedAt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(activityDateFormat));

                        // Time is measured from now using the raw CreatedAt rather than the local
                        // time. Activity first gets a time-of-day string, but every branch below
                        // replaces it.
                        var eachActivity = new ViewAllRecentActivities
                        {
                            Id = activity.Id,
                            Type = activity.Type.ToString(),
                            Activity = activity.CreatedAt.ToString("h:mm tt"),
                            IpAddress = activity.IpAddress,
                            Date = formattedActivityDate,
                            Time = FormatTimeAgo(DateTime.UtcNow - activity.CreatedAt),
                            CreatedAt = activity.CreatedAt,
                        };

                        var templateOrDocument = document.Type == DocumentType.Document ? "document" : "template";

                        // Assigned activities show the assignee's first name, or null when no
                        // assignee matches AssignTo. Every other type shows the document title
                        // followed by "document" or "template".
                        if (activity.Type == ActivityType.Created)
                        {
                            eachActivity.Activity = document.Title + " " + templateOrDocument;
                        }
                        else if (activity.Type == ActivityType.Assigned)
                        {
                            // This query runs synchronously, once for each Assigned activity,
                            // inside the loop.
                            var getAssignee = _context.Assignees.Where(u => u.Id == activity.AssignTo).Select(u => u.FirstName).FirstOrDefault();
                            eachActivity.Activity = getAssignee;
                        }
                        else if (activity.Type == ActivityType.Signed)
                        {
                            eachActivity.Activity = document.Title + " " + templateOrDocument;
                        }
                        else if (activity.Type == ActivityType.Shared)
                        {
                            eachActivity.Activity = document.Title + " " + templateOrDocument;
                        }
                        else if (activity.Type == ActivityType.Deleted)
                        {
                            eachActivity.Activity = document.Title + " " + templateOrDocument;
                        }
                        else
                        {
                            eachActivity.Activity = document.Title + " " + templateOrDocument;
                        }

                        // The bucket key is taken from the converted time, so the grouping matches
                        // the date string shown on each entry.
                        var activityDate = localCreatedAt.Date;

                        // Creates the list the first time a date is seen.
                        if (!ActivityDictionary.ContainsKey(activityDate))
                        {
                            ActivityDictionary[activityDate] = new List<ViewAllRecentActivities>();
                        }

                        ActivityDictionary[activityDate].Add(eachActivity);
                    }
                }
            }

            // Group headers are formatted again with the user's format, using the same default as
            // the per-entry dates.
            var userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";

            // Keys are already local dates.
            var recentActivities = ActivityDictionary.Select(kv =>
            {
                // No sort is applied, so groups come out in the order their dates were first added
                // during the document loop.
                return new ViewAllRecentActivitiesByDate
                {
                    Date = kv.Key.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                    Data = kv.Value
                };
            }).ToList();

            // This check cannot catch any case that the earlier checks let through with
            // activities, because every activity creates or fills a group. It fires only when the
            // documents exist but none has an activity.
            if (recentActivities.Count == 0)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No activities found.",
                };
            }
            return new ResponseType
            {
                StatusCode = 200,
                Message = "Activities found.",
                Data = recentActivities
            };
        }

        // Helper method to format time ago
        private static string FormatTimeAgo(TimeSpan timeDifference)
        {
            // Values are truncated to whole units. For example, 90 seconds gives TotalSeconds 90,
            // which is not below 60, then TotalMinutes 1.5, giving "1 minutes ago"; 30 hours gives
            // "1 days ago". A negative span falls into the first branch.
            if (timeDifference.TotalSeconds < 60)
                return $"{(int)timeDifference.TotalSeconds} seconds ago";
            else if (timeDifference.TotalMinutes < 60)
                return $"{(int)timeDifference.TotalMinutes} minutes ago";
            else if (timeDifference.TotalHours < 24)
                return $"{(int)timeDifference.TotalHours} hours ago";
            else
                return $"{(int)timeDifference.TotalDays} days ago";
        }

        /// <summary>
        /// Loads every card row for the organization and, for each one, copies the index from the
        /// DTO entry with the same id. DTO entries with no matching card in this organization are
        /// ignored, and cards with no entry keep their old index.
        /// </summary>
        public async Task<ResponseType> UpdateCardIndexing(int orgId, List<UpdateCardIndexingDto> dto)
        {
            try
            {
                var cards = await _context.organizationCardIndexings.Where(org => org.OrganizationId == orgId).ToListAsync();

                foreach (var card in cards)
                {
                    // If the same id appears more than once in dto, only its first occurrence is
                    // used.
                    var critiera = dto.Where(x => x.id == card.Id).FirstOrDefault();

                    if (critiera != null)
                    {
                        card.Index = critiera.index;

                        _context.organizationCardIndexings.Update(card);
                        // Saving happens once per matched card. A failure partway through leaves
                        // the earlier cards saved and returns 500 with the exception message.
                        await _context.SaveChangesAsync();
                    }
                }

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Index Updated.",
                };
            }
            catch (Exception e)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = e.Message,
                };
            }
        }

        /// <summary>
        /// The workspace comes from the caller, not from the user's selected workspace. The user
        /// lookup only confirms that the user in the token exists.
        /// </summary>
        public async Task<ResponseType> GetDashBoardChats(int activeWorkspaceId)
        {
            try
            {
                var userId = _jwtToken.ExtractUserId();

                var user = await _context.Users.FindAsync(userId);

                if (user == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such user found with the provided id.",
                    };
                }

                // Only messages of type Message are kept. Name is the assignee's first name when
                // the message has an AssigneeId, and otherwise the sending user's first name. IsMe
                // is true only for messages without an assignee. Results are sorted by message
                // time across all documents.
                var recentDocument = await _context.Documents
                .Where(d => d.WorkspaceId == activeWorkspaceId)
                .Include(query => query.Group)
                .ThenInclude(d => d!.Messages)
                .ThenInclude(query => query.User)
                .Include(query => query.Assignees)
                    .SelectMany(d => d.Group!.Messages.Where(query => query.MessageType == MessageTypeEnum.Message), (d, msg) => new { d.Id, MessageId = msg.Id, d.Title, Name = msg.AssigneeId != null ? msg.Assignee!.FirstName : msg.User!.FirstName, IsMe = msg.AssigneeId != null ? false : true, msg.IsRead, msg.CreatedAt })
                .OrderByDescending(d => d.CreatedAt)
                .ToListAsync();

                // Also reached when the workspace has documents but none of them has a chat
                // message.
                if (recentDocument.Count == 0)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No chats found with the provided id.",
                    };
                }

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Chats retrieved successfully.",
                    Data = recentDocument
                };
            }
            catch (Exception e)
            {
                // Any exception, including one thrown by the query, becomes a 500 that carries its
                // message.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = e.Message,
                };
            }

        }
    }
}
