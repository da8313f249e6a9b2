/*
 * Returns one page of the caller's documents from their selected workspace, with optional
 * filtering and sorting. A single EF Core query loads every non-deleted item of type Document in
 * that workspace. Each row is projected with creator and initiator names and emails, dates
 * converted to the user's timezone, and assignees ordered by Indexing. The results are
 * materialized, and all later filtering, sorting and paging run in memory. The method returns 200
 * with pagination metadata, 404 when the workspace, user or page is empty, and 500 on any
 * exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {
        public async Task<ResponseType> GetDocumentsAsync(GetDocumentViewDto dto)
        {
            try
            {
                // Get the authenticated user's ID from the token
                int userId = _jwtToken.ExtractUserId();

                // Get user's selected workspace
                var userWorkspace = await _dbContext.UserWorkspaces
                    .FirstOrDefaultAsync(uw => uw.UserId == userId && uw.IsSelected);

                // The caller must have a workspace flagged IsSelected; if several rows are
                // flagged, the first one the database returns is used.
                if (userWorkspace == null)
                {
                    return new ResponseType()
                    {
                        StatusCode = 404,
                        Message = "No workspace found, Please add a workspace first."
                    };
                }

                int selectedWorkspaceId = userWorkspace.WorkspaceId;

                // The user row is needed for ActiveOrganizationId, which feeds the timezone lookup
                // below.
                var user = await _dbContext.Users.FirstOrDefaultAsync(x => x.Id == userId);
                if (user == null)
                {
                    return new ResponseType()
                    {
                        StatusCode = 404,
                        Message = "User not found."
                    };
                }


                // This timezone converts both date and updatedAt in the projection, so the
                // reminder and date-range filters compare local times rather than stored values.
                var timezone = await TimezoneHelper.GetTimezone(userId, user.ActiveOrganizationId, _dbContext);

                // Include Initiator and filter by selected workspace only
                var query = _dbContext.Documents
                    .Include(d => d.Assignees)
                    .Include(d => d.DocumentSetting)
                    .Include(d => d.Attachments)
                    .Include(d => d.Creator)
                    .Include(d => d.Initiator)
                    .Include(d => d.Workspace)
                    .ThenInclude(w => w.Organization)
                    .ThenInclude(o => o.User)
                    .Where(d => d.WorkspaceId == selectedWorkspaceId && d.Type == DocumentType.Document && d.IsDeleted == false);

                // Nested navigations are read inside the projection, so Organization.User is
                // checked for null before its names are joined. Assignee status and origin become
                // strings here, so the filters and sorts below work on text.
                var proj = query.Select(d => new
                {
                    documentId = d.Id,
                    documentTitle = d.Title,
                    WorkspaceId = d.WorkspaceId,
                    workspace = new
                    {
                        createdBy = d.Workspace.Organization.User != null ? d.Workspace.Organization.User.FirstName + " " + d.Workspace.Organization.User.LastName : string.Empty,
                        createdById = d.Workspace.Organization.UserId
                    },
                    creator = d.Creator,
                    CreatedByName = d.Creator != null ? d.Creator.FirstName + " " + d.Creator.LastName : string.Empty,
                    InitiatorName = d.Initiator != null ? d.Initiator.FirstName + " " + d.Initiator.LastName : string.Empty,
                    CreatedEmail = d.Creator != null ? d.Creator.Email : string.Empty,
                    InitiatorEmail = d.Initiator != null ? d.Initiator.Email : string.Empty,
                    initiator = d.Initiator,
                    date = TimezoneHelper.ConvertToLocalTime(d.CreatedAt, timezone),
                    status = d.Status,
                    stringStatus = d.Status.ToString(),
                    CreatedAt = d.CreatedAt,
                    documentSetting = d.DocumentSetting,
                    assignees = d.Assignees.Select(a => new { a.Id, a.Email, Status = a.Status.ToString(), a.Label, a.Indexing }).OrderBy(x => x.Indexing).ToList(),
                    attachments = d.Attachments.Select(att => new { att.Id, att.Name }),
                    updatedAt = d.UpdatedAd.HasValue ? TimezoneHelper.ConvertToLocalTime(d.UpdatedAd ?? DateTime.UtcNow, timezone) : (DateTime?)d.UpdatedAd,
                    origin = d.Origin.ToString()
                });
                // Everything that matches the workspace query is loaded before any dto filter or
                // paging is applied, so the cost grows with the workspace's document count, not
                // with the page size.
                var res = await proj.ToListAsync();
                if (dto.ReminderInterval != ReminderDayInterval.Default)
                {
                    // Keeps only documents whose local updatedAt is at or before now minus the
                    // interval's numeric value in days; documents never updated are dropped. For
                    // example, a value of 3 keeps items last updated at least three days ago.
                    res = res.Where(x => x.updatedAt.HasValue && x.updatedAt <= DateTime.Now.AddDays(-(int)dto.ReminderInterval)).ToList();
                }

                if (dto.Status.HasValue)
                {
                    // The numeric status from the dto is converted to DocumentStatus and compared
                    // for exact equality.
                    res = res.Where(x => x.status == (DocumentStatus)Enum.ToObject(typeof(DocumentStatus), dto.Status)).ToList();
                }
                if (!string.IsNullOrEmpty(dto.FilterBy) && !string.IsNullOrEmpty(dto.Name))
                {
                    string searchTerm = dto.Name;
                    // FilterBy is matched without regard to case, and an unknown key leaves the
                    // list unfiltered. The name, email and creator filters use plain Contains and
                    // so are case-sensitive. Origin ignores case. The initiator filter trims the
                    // search term and lowercases both sides.
                    switch (dto.FilterBy.ToLower())
                    {
                        case "name":
                            res = res.Where(x => x.documentTitle.Contains(searchTerm)).ToList();
                            break;
                        case "email":
                            res = res.Where(x => x.assignees.Any(a => a.Email.Contains(searchTerm))).ToList();
                            break;
                        case "creator":
                            res = res.Where(x => x.CreatedByName.Contains(searchTerm)).ToList();
                            break;
                        case "origin":
                            res = res.Where(x => x.origin.ToString().Contains(searchTerm, StringComparison.OrdinalIgnoreCase)).ToList();
                            break;
                        case "initiator":
                            string lowerSearchTerm = searchTerm.Trim().ToLower();
                            res = res.Where(x => x.InitiatorName != null && x.InitiatorName.ToLower().Contains(lowerSearchTerm)).ToList();
                            break;
                        case "date":
                            // An unparseable date leaves the list unchanged. A parsed date is
                            // compared with the stored CreatedAt, not with the timezone-converted
                            // date field.
                            if (DateTime.TryParse(searchTerm, out DateTime parsedDate))
                            {
                                res = res.Where(x => x.CreatedAt.Date == parsedDate.Date).ToList();
                            }
                            break;
                    }
                }
                // Apply dynamic sorting
                if (!string.IsNullOrEmpty(dto.SortBy) && dto.Order != SortOrder.None)
                {
                    bool sortDescending = dto.Order == SortOrder.Desc;
                    switch (dto.SortBy.ToLower())
                    {
                        case "name":
                            res = sortDescending ? res.OrderByDescending(x => x.documentTitle).ToList() : res.OrderBy(x => x.documentTitle).ToList();
                            break;
                        case "creator":
                            res = sortDescending ? res.OrderByDescending(x => x.CreatedByName).ToList() : res.OrderBy(x => x.CreatedByName).ToList();
                            break;
                        case "origin":
                            // Origin was already turned into its enum name, so this sorts
                            // alphabetically by name rather than by enum value.
                            res = sortDescending ? res.OrderByDescending(x => x.origin).ToList() : res.OrderBy(x => x.origin).ToList();
                            break;
                        case "initiator":
                            res = sortDescending ? res.OrderByDescending(x => x.InitiatorName).ToList() : res.OrderBy(x => x.InitiatorName).ToList();
                            break;
                        case "date":
                            res = sortDescending ? res.OrderByDescending(x => x.CreatedAt).ToList() : res.OrderBy(x => x.CreatedAt).ToList();
                            break;
                    }

                }
                else
                {
                    res = res.OrderByDescending(q => q.CreatedAt).ToList();
                }
                // The range applies only when both bounds are present. It runs before counting, so
                // total_count and total_pages reflect it, and documents with no updatedAt are
                // excluded.
                if (dto.FromDate != null && dto.ToDate != null)
                {
                    res = res.Where(x => x.updatedAt.HasValue && x.updatedAt >= dto.FromDate && x.updatedAt <= dto.ToDate).ToList();
                }
                // The count is taken after every filter but before paging; hasNextPage and
                // total_pages are derived from it.
                int noi = res.Count();
                // PageNo is zero-based: PageNo 2 with PageSize 10 skips 20 items and returns items
                // 21 to 30.
                int noSkip = dto.PageNo * dto.PageSize;
                var rs = res.Skip(noSkip).Take(dto.PageSize).ToList();

                if (rs.Any())
                {
                    var userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                    var userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                    var userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                    // Copies each paged item into a new anonymous object with the same fields,
                    // which form the response payload.
                    var response = rs.Select(d => new
                    {
                        d.documentId,
                        d.documentTitle,
                        d.WorkspaceId,
                        d.workspace,
                        d.creator,
                        d.CreatedByName,
                        d.InitiatorName,
                        d.CreatedEmail,
                        d.InitiatorEmail,
                        d.initiator,
                        d.date,
                        d.status,
                        d.stringStatus,
                        d.CreatedAt,
                        d.documentSetting,
                        d.assignees,
                        d.attachments,
                        d.updatedAt,
                        d.origin
                    }).ToList();

                    // Worked example: with 25 matches, PageNo 1 and PageSize 10, noSkip is 10.
                    // hasNextPage is true because 25 > 20, hasPreviousPage is true, and
                    // total_pages is ceil(2.5) = 3.
                    return new ResponseType()
                    {
                        StatusCode = 200,
                        Message = "Data found.",
                        Data = new
                        {
                            hasNextPage = noi > noSkip + dto.PageSize,
                            hasPreviousPage = dto.PageNo > 0,
                            page = dto.PageNo,
                            total_pages = (int)Math.Ceiling((double)noi / dto.PageSize),
                            total_count = noi,
                            data = response
                        }
                    };
                }
                else
                {
                    // A page number beyond the last page also ends here, so callers get 404
                    // instead of an empty list.
                    return new ResponseType()
                    {
                        StatusCode = 404,
                        Message = "Data not found.",
                    };
                }
            }
            catch (Exception ex)
            {
                // Any exception in the lookups, the query or the in-memory steps becomes a 500
                // response, with the exception text appended to the message.
                return new ResponseType()
                {
                    StatusCode = 500,
                    Message = "An error occurred while retrieving documents: " + ex.Message,
                    Data = null
                };
            }
        }
    }
}
