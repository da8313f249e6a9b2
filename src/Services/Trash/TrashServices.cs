/*
 * Serves a workspace's trash: it lists soft-deleted documents with filtering, sorting, paging and
 * per-user date formatting, restores chosen documents, and permanently deletes chosen documents
 * along with their dependent rows. Each public method reads the caller's id from the JWT, then
 * finds that user's workspace row marked IsSelected, using 0 when there is none. Each one acts
 * only on documents in that workspace whose IsDeleted is true. Document queries call
 * IgnoreQueryFilters, so no global filter configured on Documents can hide these rows. Recovery
 * adds one history entry per document, while permanent deletion removes child records before the
 * document and saves once.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.Trash
{
    /// <summary>
    /// Inherits ControllerBase only so RecoverOrganizationDocuments can build its responses with
    /// the Ok and NotFound helpers.
    /// </summary>
    public class TrashServices : ControllerBase, ITrashServices
    {
        private readonly DatabaseContext dbContext;
        private readonly IJwtToken _jwtToken;
        private readonly ITimezoneHelper _timezoneHelper;
        public TrashServices(DatabaseContext _dbContext, IJwtToken jwtToken,ITimezoneHelper timezoneHelper)
        {
            dbContext = _dbContext;
            _jwtToken = jwtToken;
            _timezoneHelper = timezoneHelper;
        }
        /// <summary>
        /// RecycledMessage is used by recovery, while PermanentMessage is used only when exactly
        /// one document is permanently deleted.
        /// </summary>
        private const string SuccessMessage = "Data retrieved successfully";
        private const string NotFoundMessage = "No data found.";
        private const string RecycledMessage = "Data recycled successfully.";
        private const string PermanentMessage = "Document permanently deleted.";


        public async Task<ResponseType> GetOrganizationTrashDocuments(DTO.TrashSearchRequest dto)
        {
            var userId = _jwtToken.ExtractUserId();
            var user = await dbContext.Users.FindAsync(userId);

            // Stays 0 when the user has no selected workspace, so the query below then matches
            // only documents stored with WorkspaceId 0.
            int currentWorkspaceId = 0;
            var userWorkspace = await dbContext.UserWorkspaces
                .FirstOrDefaultAsync(uw => uw.IsSelected && uw.UserId == userId);

            if (userWorkspace != null)
            {
                currentWorkspaceId = userWorkspace.WorkspaceId;
            }

            // Loads every trashed document of the workspace into memory and includes DeletedBy so
            // its name can be filtered and shown. All filtering, sorting and paging after this run
            // as LINQ to Objects, using .NET string comparison rather than database collation.
            var documentsQuery = await dbContext.Documents.IgnoreQueryFilters().Include(d => d.DeletedBy)
                                 .Where(d => d.WorkspaceId == currentWorkspaceId && d.IsDeleted == true).ToListAsync();

            // The text filter runs only when both FilterBy and Name are non-blank, and an
            // unrecognised FilterBy leaves the list unchanged.
            if (!string.IsNullOrWhiteSpace(dto.FilterBy) && !string.IsNullOrWhiteSpace(dto.Name))
            {
                // Matching is a case-insensitive substring test on the trimmed text, so " lease "
                // matches the title "Office LEASE".
                var filterValue = dto.Name.Trim().ToLower();

                switch (dto.FilterBy.ToLower())
                {
                    case "name":
                        documentsQuery = documentsQuery
                            .Where(d => d.Title != null && d.Title.ToLower().Contains(filterValue)).ToList();
                        break;

                    case "documenttype":
                        // Compares against the enum member's name, so part of a type name is
                        // enough to match.
                        documentsQuery = documentsQuery
                            .Where(d => d.Type.ToString().ToLower().Contains(filterValue)).ToList();
                        break;

                    case "deletedby":
                        documentsQuery = documentsQuery
                            .Where(d => d.DeletedBy != null &&
                                       (d.DeletedBy.FirstName + " " + d.DeletedBy.LastName).ToLower().Contains(filterValue)).ToList();
                        break;

                    case "deletiondatetime":

                        // An unparseable value skips this filter entirely. A parsed one is
                        // compared only by calendar day against the stored DeletionDateTime, not
                        // against the timezone-converted time shown to the user.
                        if (DateTime.TryParse(dto.Name, out var parsedDate))
                        {
                            documentsQuery = documentsQuery
                                .Where(d => d.DeletionDateTime.Date == parsedDate.Date).ToList();
                        }
                        break;
                }
            }

            // The Type filter is independent of FilterBy and narrows whatever the text filter
            // left.
            if (dto.Type.HasValue)
            {
                documentsQuery = documentsQuery
                    .Where(d => d.Type == dto.Type)
                    .ToList();
            }

            // Sorting applies only when SortBy is set and Order is not None, and an unrecognised
            // SortBy falls back to newest CreatedAt first, ignoring Order. Sorting by "deletedby"
            // uses the first name only, and documents with no DeletedBy get a null key, which
            // sorts first in ascending order.
            if (!string.IsNullOrEmpty(dto.SortBy) && dto.Order != e_signature_dotnet.DTO.SortOrder.None)
            {
                bool isDescending = dto.Order == e_signature_dotnet.DTO.SortOrder.Desc;

                documentsQuery = dto.SortBy.ToLower() switch
                {
                    "name" => isDescending ? documentsQuery.OrderByDescending(d => d.Title).ToList() : documentsQuery.OrderBy(d => d.Title).ToList(),
                    "documenttype" => isDescending ? documentsQuery.OrderByDescending(d => d.Type).ToList() : documentsQuery.OrderBy(d => d.Type).ToList(),
                    "deletedby" => isDescending ? documentsQuery.OrderByDescending(d => d.DeletedBy?.FirstName).ToList() : documentsQuery.OrderBy(d => d.DeletedBy?.FirstName).ToList(),
                    "deletiondatetime" => isDescending ? documentsQuery.OrderByDescending(d => d.DeletionDateTime).ToList() : documentsQuery.OrderBy(d => d.DeletionDateTime).ToList(),
                    _ => documentsQuery.OrderByDescending(d => d.CreatedAt).ToList()
                };
            }
            else
            {
                documentsQuery = documentsQuery.OrderByDescending(d => d.CreatedAt).ToList();
            }

            
            // These fallbacks apply when the helper returns null for the user's preference.
            var userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
            var userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
            var userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

            // The total is counted after filtering and before paging, so it reflects every
            // matching document.
            var totalCount = documentsQuery.Count;
            // PageNo is zero-based, so PageNo 2 with PageSize 10 skips 20 and returns items 21 to
            // 30.
            int skip = dto.PageNo * dto.PageSize;

            var rawDocuments = documentsQuery
                .Skip(skip)
                .Take(dto.PageSize)
                .Select(d => new
                {
                    documentId = d.Id,
                    DocumentName = d.Title,
                    DeletedBy = d.DeletedBy != null ? d.DeletedBy.FirstName + " " + d.DeletedBy.LastName : "",
                    DocumentType = d.Type.ToString(),
                    DeletionDateTime = d.DeletionDateTime,
                    DeletionReason = d.DeletionReason,
                })
                .ToList(); 

           
            // Conversion runs after paging, so only the documents on this page are converted. Each
            // item keeps the raw DeletionDateTime alongside the three formatted strings.
            var formattedDocuments = rawDocuments.Select(d =>
            {
                // Converts the deletion time into the user's timezone once, and all three
                // formatted strings reuse that value.
                var convertedTime = _timezoneHelper.ConvertToLocalTime(d.DeletionDateTime, userTimezone);
                return new
                {
                    d.documentId,
                    d.DocumentName,
                    d.DeletedBy,
                    d.DocumentType,
                    d.DeletionDateTime,
                    d.DeletionReason,
                    FormattedDateTime = convertedTime.ToString($"{_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)} {userTimeFormat}"),
                    FormattedDate = convertedTime.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                    FormattedTime = convertedTime.ToString(userTimeFormat)
                };
            }).ToList();

            // With 25 matches and PageSize 10, PageNo 1 gives 25 > 20, so there is a next page,
            // while PageNo 2 gives 25 > 30, so there is none.
            bool hasNextPage = totalCount > skip + dto.PageSize;
            bool hasPreviousPage = dto.PageNo > 0;
            // Rounds up so a partial page counts: 25 / 10 = 2.5 becomes 3.
            int totalPages = (int)Math.Ceiling((double)totalCount / dto.PageSize);

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Trashed documents fetched successfully.",
                Data = new
                {
                    HasNextPage = hasNextPage,
                    HasPreviousPage = hasPreviousPage,
                    TotalCount = totalCount,
                    TotalPages = totalPages,
                    PageNo = dto.PageNo,
                    PageSize = dto.PageSize,
                    Documents = formattedDocuments
                }
            };
        }

        /// <summary>
        /// Returns the WorkspaceId of the user's selected workspace row, or 0 when the user has
        /// none selected.
        /// </summary>
        private async Task<int> GetCurrentWorkspaceIdAsync(int userId)
        {
            var userWorkspace = await dbContext.UserWorkspaces
                .FirstOrDefaultAsync(uw => uw.IsSelected && uw.UserId == userId);
            return userWorkspace != null ? userWorkspace.WorkspaceId : 0;
        }

        public async Task<ActionResult> RecoverOrganizationDocuments([FromBody] List<int> documentIds)
        {
            int userId = _jwtToken.ExtractUserId();
            int currentWorkspaceId = await GetCurrentWorkspaceIdAsync(userId);

            // Ids that are in another workspace, not deleted or missing are silently skipped. An
            // empty id list therefore matches nothing and ends in NotFound.
            var documents = dbContext.Documents
                .IgnoreQueryFilters().Where(d => documentIds.Contains(d.Id) && d.WorkspaceId == currentWorkspaceId && d.IsDeleted == true).ToList();

            if (documents.Any())
            {
                // The user is loaded once and reused for every history entry's name.
                var user = await dbContext.Users.FindAsync(userId);
                foreach (var doc in documents)
                {
                    // Clearing IsDeleted is the whole restore. DeletedBy, DeletionDateTime and
                    // DeletionReason keep their values.
                    doc.IsDeleted = false;
                    // Name stores the plain full name, while message embeds HTML markup, so both
                    // names are HTML-encoded there.
                    var history = new DocumentHistory
                    {
                        DocumentId = doc.Id,
                        Name = user.FirstName + " " + user.LastName,
                        status = DocumentHistoryStatus.Recovered,
                        message = $"<b>{System.Net.WebUtility.HtmlEncode(user.FirstName)} {System.Net.WebUtility.HtmlEncode(user.LastName)}</b> has recovered the document from the trash.",
                        CreatedAt=DateTime.UtcNow
                    };

                    dbContext.DocumentHistories.Add(history);
                }

                // One save writes every restored flag and history row together.
                await dbContext.SaveChangesAsync();
                return Ok(new { message = RecycledMessage });
            }

            return NotFound(new { message = NotFoundMessage });
        }

        /// <summary>
        /// Unlike recovery, this returns a ResponseType and turns any exception into a 500 carrying
        /// the exception's message.
        /// </summary>
        public async Task<ResponseType> PermanentOrganizationDocumentsDelete([FromBody] List<int> documentid)
        {
            try
            {
                int userId = _jwtToken.ExtractUserId();
                int currentWorkspaceId = await GetCurrentWorkspaceIdAsync(userId);

                // All dependents are eager-loaded so each can be removed explicitly before its
                // document, including overlays reached through both files and assignees.
                var documents = await dbContext.Documents.IgnoreQueryFilters()
                .Include(x => x.Assignees).ThenInclude(x => x.Overlays)
                .Include(x => x.Files).ThenInclude(f => f.Overlays)
                .Include(x => x.Activities)
                .Include(x => x.documentHistories)
                .Include(x => x.Attachments)
                .Where(d => documentid.Contains(d.Id) && d.WorkspaceId == currentWorkspaceId && d.IsDeleted == true).ToListAsync();

                if (documents.Any())
                {
                    foreach (var doc in documents)
                    {

                        // A file's overlays are removed before the files themselves. Assignees
                        // below follow the same order for their own overlays.
                        if (doc.Files.Count > 0)
                        {
                            foreach (var file in doc.Files)
                            {
                                if (file.Overlays.Count > 0)
                                {
                                    dbContext.Overlays.RemoveRange(file.Overlays);
                                }

                            }
                            dbContext.Files.RemoveRange(doc.Files);
                        }
                        if (doc.Activities.Count > 0)
                        {
                            dbContext.Activities.RemoveRange(doc.Activities);
                        }
                        if (doc.Assignees.Count > 0)
                        {
                            foreach (var assignee in doc.Assignees)
                            {
                                if (assignee.Overlays.Count > 0)
                                {
                                    dbContext.Overlays.RemoveRange(assignee.Overlays);
                                }

                            }
                            dbContext.Assignees.RemoveRange(doc.Assignees);
                        }
                        if (doc.documentHistories.Count > 0)
                        {
                            dbContext.DocumentHistories.RemoveRange(doc.documentHistories);
                        }
                        if (doc.Attachments.Count > 0)
                        {
                            dbContext.Attachments.RemoveRange(doc.Attachments);
                        }

                        dbContext.Documents.Remove(doc);
                        dbContext.Documents.Remove(doc);
                    }


                    // A single SaveChangesAsync applies every removal for all selected documents
                    // in one call.
                    await dbContext.SaveChangesAsync();
                    // The message depends on how many documents matched: one gives
                    // PermanentMessage, and more give the plural text.
                    return new ResponseType { StatusCode = 200, Message = documents.Count == 1 ? PermanentMessage : "Documents permanently deleted." };
                }

                return new ResponseType { StatusCode = 404, Message = NotFoundMessage };
            }
            catch (Exception e)
            {
                // Any failure, including one during SaveChangesAsync, is returned as status 500
                // with the exception's message, without rethrowing.
                return new ResponseType { StatusCode = 500, Message = e.Message };
            }
        }
    }
}
