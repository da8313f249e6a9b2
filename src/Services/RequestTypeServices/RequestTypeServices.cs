/*
 * Manages request types and the workspaces each one is linked to, through the shared
 * DatabaseContext. Each request type is a name tagged with a RequestMode of Revision, Decline or
 * Cancel. Listing finds the current user's selected workspace from the token's user id, then
 * filters, sorts and pages request types in the database. It then formats each creation date with
 * the user's timezone and format preferences. Create and update run inside a database transaction,
 * so a request type row and its workspace links are saved or rolled back together. Deletion only
 * sets IsRemoved, and the list query hides such rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.DTO.TypeRequestDto;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.src.Services.TypeRequestServices;

namespace e_signature_dotnet.src.Services.RequestTypeServices
{
    public class RequestTypeServices : IRequestTypeServices
    {
        /// <summary>
        /// Shared EF context that every method reads and writes through; create and update also
        /// open their transactions on it.
        /// </summary>
        readonly DatabaseContext _context;
        /// <summary>
        /// Supplies the current user's id, which the list query uses to find the active workspace.
        /// </summary>
        readonly IJwtToken _jwtToken;
        /// <summary>
        /// Supplies the timezone and date and time format preferences, plus the conversions used to
        /// format CreatedAt in the list result.
        /// </summary>
        readonly ITimezoneHelper _timezoneHelper;

        public RequestTypeServices(DatabaseContext context, IJwtToken jwtToken, ITimezoneHelper timezoneHelper)
        {
            _context = context;
            _jwtToken = jwtToken;
            _timezoneHelper = timezoneHelper;
        }

        // GetRequestTypes function is written to get all request types
        public async Task<object> GetRequestTypesAsync(GetRequestTypeViewDto dto)
        {
            int currentUserTokenId = _jwtToken.ExtractUserId();
            var existingUser = (await _context.Users.FindAsync(currentUserTokenId))!;

            // The user's selected workspace decides which request types are visible, because its
            // WorkspaceId is compared against each request type's links in the filters below.
            var activeWorkspace = await _context.UserWorkspaces.Where(uw => uw.IsSelected == true && uw.UserId == currentUserTokenId).FirstOrDefaultAsync()!;

            // Workspace links and their Workspace are included so the projection can read each
            // workspace's Title.
            IQueryable<RequestType> query = _context.RequestTypes
                .Include(rt => rt.RequestTypeWorkspaces)
                .ThenInclude(rtw => rtw.Workspace);

            // Type is matched by enum name. For Revision, Decline or Cancel the query keeps only
            // that type linked to the active workspace, while any other value applies neither the
            // type filter nor the workspace filter.
            if (dto.Type.ToString() == RequestMode.Revision.ToString())
            {
                query = query.Where(r => r.Type == RequestMode.Revision && r.RequestTypeWorkspaces.Any(x => x.WorkspaceId == activeWorkspace.WorkspaceId));
            }
            else if (dto.Type.ToString() == RequestMode.Decline.ToString())
            {
                query = query.Where(r => r.Type == RequestMode.Decline && r.RequestTypeWorkspaces.Any(x => x.WorkspaceId == activeWorkspace.WorkspaceId));
            }
            else if (dto.Type.ToString() == RequestMode.Cancel.ToString())
            {
                query = query.Where(r => r.Type == RequestMode.Cancel && r.RequestTypeWorkspaces.Any(x => x.WorkspaceId == activeWorkspace.WorkspaceId));
            }

            if (!string.IsNullOrEmpty(dto.Name))
            {
                // Substring match on Name; a null or empty Name leaves the query unfiltered.
                query = query.Where(r => r.Name.Contains(dto.Name));
            }

            // Sorting applies only when both SortBy and a non-None Order are given; otherwise rows
            // come newest first by CreatedAt.
            if (!string.IsNullOrEmpty(dto.SortBy) && dto.Order != SortOrder.None)
            {
                switch (dto.SortBy)
                {
                    // "name" is the only recognised key, so any other SortBy with an Order set
                    // leaves the query without an ordering.
                    case "name":
                        query = dto.Order == SortOrder.Desc ? query.OrderByDescending(query => query.Name) : query.OrderBy(query => query.Name);
                        break;
                }
            }
            else
            {
                query = query.OrderByDescending(query => query.CreatedAt);
            }


            // PageNo is zero-based: with PageSize 10, PageNo 2 skips 20 rows and takes rows 21 to
            // 30. Removed rows are excluded before paging, and the projection runs in the
            // database, mapping each workspace link to its id and Title.
            var reasonToReturn = query.Where(x => x.IsRemoved == false).Skip(dto.PageNo * dto.PageSize).Take(dto.PageSize).Select(r => new ViewRequestTypeDto
            {
                Id = r.Id,
                Name = r.Name,
                Type = r.Type,
                Workspaces = r.RequestTypeWorkspaces.Select(x => new ViewRequestTypeWorkspacesDto
                {
                    Id = x.WorkspaceId,
                    Name = x.Workspace.Title
                }).ToList(),
                CreatedAt = r.CreatedAt,
                IsRemoved = r.IsRemoved,
            }).ToList();

            // Get user's timezone and format preferences
            string userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
            // Each preference falls back to a fixed default when the helper returns null.
            string userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
            // The time format is used directly as a .NET format string, while the date format is
            // first passed through ConvertToDotNetDateFormat.
            string userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

            // Format dates in user timezone
            var formattedResult = reasonToReturn.Select(r =>
            {
                // Conversion happens per row after the page is loaded, so the sorting and paging
                // above still work on the stored CreatedAt values.
                var localizedDate = _timezoneHelper.ConvertToLocalTime(r.CreatedAt, userTimezone);
                return new
                {
                    r.Id,
                    r.Name,
                    r.Type,
                    r.Workspaces,
                    r.CreatedAt, // Keep original UTC date for sorting
                    r.IsRemoved,
                    CreatedAt_Formatted = localizedDate.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                    CreatedAt_Date = localizedDate.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                    CreatedAt_Time = localizedDate.ToString(userTimeFormat),
                };
            }).ToList();

            // Counts every non-removed row that matches the filters, ignoring paging, so
            // TotalCount covers all pages.
            int count = await query.Where(x => x.IsRemoved == false).CountAsync();
            int skip = dto.PageNo * dto.PageSize;
            // Rounds up so a partial last page still counts: 23 rows at PageSize 10 give 2.3,
            // hence 3 pages.
            int totalPages = (int)Math.Ceiling((double)count / dto.PageSize);
            // True when rows remain past this page: with 23 rows and PageSize 10, PageNo 1 gives
            // 23 > 20, which is true, and PageNo 2 gives 23 > 30, which is false.
            var hasMore = count > skip + dto.PageSize;
            var hasPrevious = dto.PageNo > 0;

            var response = new
            {
                TotalCount = count,
                TotalPages = totalPages,
                Page = dto.PageNo,
                HasMore = hasMore,
                HasPrevious = hasPrevious,
                Size = dto.PageSize,
                Data = formattedResult
            };

            return response;
        }

        // GetRequestType function is written to get a request type by id
        public async Task<ResponseType> GetRequestTypeByIdAsync(int id)
        {
            // Not filtered on IsRemoved, so a soft-deleted row is still returned; when no row
            // matches, Data is null and the status is still 200.
            var requestType = await _context.RequestTypes.FirstOrDefaultAsync(r => r.Id == id)!;
            return new ResponseType
            {
                StatusCode = 200,
                Message = "Request type retrieved successfully.",
                Data = requestType
            };
        }

        // CreateRequestType function is written to create a new request type
        public async Task<ResponseType> CreateRequestTypeAsync(RequestTypeDto requestType)
        {
            var response = new ResponseType();
            // One transaction covers both saves below, so a failure while adding workspace links
            // also rolls back the new request type.
            var transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                // An empty workspace list is rejected with 409 before anything is written.
                if (!requestType.WorkSpaceIds.Any())
                {
                    response.StatusCode = 409;
                    response.Message = "Please select at least one workspace.";
                    return response;
                }
                var newRequestType = new RequestType
                {
                    Name = requestType.Name,
                    Type = requestType.Type
                };

                _context.RequestTypes.Add(newRequestType);
                // Saved first so the database assigns newRequestType.Id, which each workspace link
                // below needs as its RequestTypeId.
                await _context.SaveChangesAsync();

                foreach (var workspaceId in requestType.WorkSpaceIds)
                {
                    var requestTypeWorkspace = new RequestTypeWorkspace
                    {
                        RequestTypeId = newRequestType.Id,
                        WorkspaceId = workspaceId
                    };
                    _context.RequestTypeWorkspaces.Add(requestTypeWorkspace);
                }

                await _context.SaveChangesAsync();

                await transaction.CommitAsync();

                // The message depends on Type: Revision and Cancel have their own messages, and
                // any other type falls through to the final message.
                if (requestType.Type == RequestMode.Revision)
                {
                    response.StatusCode = 200;
                    response.Message = "Revision reason created successfully.";
                    return response;
                }
                if (requestType.Type == RequestMode.Cancel)
                {
                    response.StatusCode = 200;
                    response.Message = "Cancelation reason created successfully.";
                    return response;
                }

                response.StatusCode = 200;
                response.Message = "Deletion reason created successfully.";
                return response;
            }
            catch (Exception ex)
            {
                // An exception from either save rolls back the transaction and is returned as a
                // 500 with the exception's message instead of being rethrown.
                await transaction.RollbackAsync();
                var errorResponse = new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message
                };
                return errorResponse;
            }
        }

        // UpdateRequestType function is written to update a request type
        public async Task<ResponseType> UpdateRequestTypeAsync(int id, RequestTypeDto requestType)
        {
            // As in create, the transaction spans the row update and the workspace link changes so
            // they commit or roll back together.
            var transaction = await _context.Database.BeginTransactionAsync();
            var response = new ResponseType();
            try
            {
                if (!requestType.WorkSpaceIds.Any())
                {
                    response.StatusCode = 409;
                    response.Message = "Please select atleast one workspace.";
                    return response;
                }
                // FindAsync returns null for an unknown id, which is answered with 404 before any
                // change is saved.
                var existingRequestType = await _context.RequestTypes.FindAsync(id);
                if (existingRequestType == null)
                {
                    response.StatusCode = 404;
                    response.Message = "RequestType not found";
                    return response;
                }

                // Update the properties
                existingRequestType.Name = requestType.Name;
                existingRequestType.Type = requestType.Type;

                // Save changes to the database
                await _context.SaveChangesAsync();

                // Fetch existing workspaces for this request type
                var existingRequestTypeWorkspaces = await _context.RequestTypeWorkspaces
                    .Where(rtw => rtw.RequestTypeId == id)
                    .ToListAsync();

                // Remove workspaces that are no longer in the updated list
                var workspacesIds = requestType.WorkSpaceIds;

                // Links are synchronised as a difference: with existing links {1, 2} and new ids
                // {2, 3}, link 1 is removed here, link 2 is kept, and link 3 is added below.
                var workspacesToRemove = existingRequestTypeWorkspaces
                    .Where(rtw => !workspacesIds.Contains(rtw.WorkspaceId))
                    .ToList();

                _context.RequestTypeWorkspaces.RemoveRange(workspacesToRemove);
                await _context.SaveChangesAsync();

                // Add new workspaces
                var workspacesToAdd = workspacesIds
                    .Where(workspaceId => !existingRequestTypeWorkspaces.Any(rtw => rtw.WorkspaceId == workspaceId))
                    .Select(workspaceId => new RequestTypeWorkspace
                    {
                        RequestTypeId = id,
                        WorkspaceId = workspaceId
                    })
                    .ToList();

                // Ids that were already linked before this update are skipped, so unchanged links
                // are not added a second time.
                _context.RequestTypeWorkspaces.AddRange(workspacesToAdd);

                // Save changes
                await _context.SaveChangesAsync();
                await transaction.CommitAsync();

                response.StatusCode = 200;
                response.Data = existingRequestType;
                // Decline, Revision and every other type each get their own message, and Data
                // carries the tracked entity with its updated Name and Type.
                if (requestType.Type == RequestMode.Decline)
                {
                    response.Message = "Deletion reason updated successfully.";
                }
                else if (requestType.Type == RequestMode.Revision)
                {
                    response.Message = "Revision reason updated successfully.";
                }
                else
                {
                    response.Message = "Cancelation reason updated successfully.";
                }
                return response;
            }
            catch (Exception ex)
            {
                // Rolls back the row update and any link removals already saved inside this
                // transaction.
                await transaction.RollbackAsync();
                response.StatusCode = 500;
                response.Message = ex.Message;
                return response;
            }
        }

        // DeleteRequestType function is written to delete multiple request types
        public async Task<ResponseType> DeleteMultipleRequestTypeAsync(List<int> ids)
        {
            // Ids that match no row are skipped without error, so the response is 200 even when
            // none were found.
            foreach (var id in ids)
            {
                var requestType = await _context.RequestTypes.FindAsync(id);
                if (requestType != null)
                {
                    // Soft delete: the row and its workspace links stay in the database, and
                    // GetRequestTypesAsync excludes the row through IsRemoved.
                    requestType.IsRemoved = true;
                }
            }

            // A single save after the loop writes every flagged row together.
            await _context.SaveChangesAsync();
            return new ResponseType
            {
                StatusCode = 200,
                Message = "Deleted Successfully."
            };
        }
    }
}
