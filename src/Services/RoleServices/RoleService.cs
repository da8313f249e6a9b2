/*
 * Manages roles and their permission sets, where every role is owned by a top-level account: the
 * user's ParentId if set, otherwise the user's own Id. Creating a role validates the input,
 * rejects a duplicate name or unknown permission names, then stores the role together with its
 * permissions. Listing filters, sorts and pages the owner's roles, orders each role's permissions
 * in a fixed menu order and formats creation times in the caller's timezone. There are two update
 * paths: one rebuilds the permission set from a list of permission-name ids with view-only
 * defaults, the other upserts full permission flags. All methods share one DatabaseContext, and
 * each write ends with a single SaveChangesAsync.
 */
using System.ComponentModel.DataAnnotations;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.DTO;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.RoleDto;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using Hangfire.States;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.RoleServices
{
    /// <summary>
    /// Derives from ControllerBase so its methods can build HTTP results such as Ok, NotFound and
    /// Conflict directly. UpdateMainRoleData is the exception and returns a ResponseType instead.
    /// </summary>
    public class RoleService : ControllerBase, IRoleService
    {
        private readonly DatabaseContext dbContext;
        private readonly IConfiguration _configuration;
        private readonly ITimezoneHelper _timezoneHelper;

        private readonly IJwtToken _jwtToken;
        /// <summary>
        /// Only the database context and timezone helper are used by the methods here; the
        /// configuration and JWT dependencies are stored but never read.
        /// </summary>
        public RoleService(DatabaseContext _dbContext, IConfiguration configuration, ITimezoneHelper timezoneHelper, IJwtToken jwtToken)
        {
            dbContext = _dbContext;
            _configuration = configuration;
            _timezoneHelper = timezoneHelper;
            _jwtToken = jwtToken;
        }
        /// <summary>
        /// Returns 400 on validation errors, 409 on a duplicate name, 404 on an unknown permission
        /// name and 200 once the role is saved.
        /// </summary>
        public async Task<IActionResult> CreateRoleAsync(int userId, [FromBody] CreateRoleDto role)
        {

            // With validateAllProperties set to true, every data-annotation attribute on the DTO
            // is checked, not only Required. Each failure message is collected into the 400
            // response.
            var validationContext = new ValidationContext(role);
            var validationResults = new List<ValidationResult>();
            var isValid = Validator.TryValidateObject(role, validationContext, validationResults, true);
            if (!isValid)
            {
                var validationErrors = validationResults.Select(v => v.ErrorMessage).ToList();
                return BadRequest(new ValidationResponseDto<List<string>>(validationErrors));
            }
            var user = await dbContext.Users.FindAsync(userId);
            // Scopes roles to the owning account. For example, user 7 with ParentId 3 creates and
            // sees roles stored under UserId 3, shared with the other users under that parent.
            var parentId = user.ParentId ?? user.Id;
            // A role name only has to be unique within one owner, so two different accounts may
            // each have a role with the same name.
            var roleData = await dbContext.Roles.Where(r => r.Name == role.Name && r.UserId == parentId).FirstOrDefaultAsync();
            if (roleData != null)
            {
                return Conflict(new Response<string>("The role already exists with the name '" + role.Name + "'"));
            }
            var permission = role.Permissions.Select(p => new Permission
            {
                PermissionNameId = p.PermissionNameId
            }).ToList();
            // Runs one synchronous Find for each requested permission. If any id has no
            // PermissionName row, the request returns 404 before anything is added to the context.
            if (permission.Any(p => dbContext.PermissionNames.Find(p.PermissionNameId) == null))
            {
                return NotFound(new Response<string>("No such permission found"));
            }
            // IsView is forced to true for every permission, whatever the caller sent. Each
            // permission's CreatedAt comes from the DTO, while the role's own CreatedAt is set to
            // the current UTC time.
            var roleDto = new Role
            {
                Name = role.Name,
                UserId = parentId,
                Permissions = role.Permissions.Select(p => new Permission
                {
                    PermissionNameId = p.PermissionNameId,
                    IsCreate = p.IsCreate,
                    IsDelete = p.IsDelete,
                    IsUpdate = p.IsUpdate,
                    IsView = true,
                    CreatedAt = role.CreatedAt,
                }).ToList(),
                CreatedAt = DateTime.UtcNow,

            };
            // The permissions are attached through the role's navigation collection, so one
            // SaveChangesAsync inserts the role and all of its permissions together.
            dbContext.Roles.Add(roleDto);
            await dbContext.SaveChangesAsync();

            return Ok(new Response<string>("Role added successfully"));
        }

        /// <summary>
        /// The id is read from the request body rather than the route. It is not checked against
        /// the caller's owner, so any existing role id can be deleted.
        /// </summary>
        public async Task<IActionResult> DeleteRoleAsync([FromBody] int id)
        {
            var role = await dbContext.Roles.FindAsync(id);
            if (role == null)
            {
                return NotFound(new Response<string>("No such role  found"));
            }
            dbContext.Roles.Remove(role);
            await dbContext.SaveChangesAsync();

            return Ok(new Response<string>("Role deleted successfully"));
        }

        /// <summary>
        /// Returns every permission name with no filtering or paging. These are the catalogue ids
        /// that the create and update methods accept.
        /// </summary>
        public async Task<ActionResult<IEnumerable<PermissionName>>> GetPermissionNameAsync()
        {
            var permissionNames = await dbContext.PermissionNames.ToListAsync();
            return permissionNames;
        }

        /// <summary>
        /// Builds a paged, sorted view of the owner's roles, with formatted dates and pagination
        /// metadata. Any exception is turned into a 400 carrying the exception message.
        /// </summary>
        public async Task<ActionResult<IEnumerable<GetRoleDto>>> GetRoleAsync(int userId, WorkspaceViewDto dto)
        {
            try
            {
                // Page numbers are zero-based. For example, PageNo 2 with PageSize 10 skips 20
                // roles and returns roles 21 to 30.
                var skipCount = dto.PageNo * dto.PageSize;

                var user = await dbContext.Users.FindAsync(userId);
                var parentId = user.ParentId ?? user.Id;

                var queryData = dbContext.Roles.Where(x => x.UserId == parentId).Include(r => r.Permissions).ThenInclude(p => p.PermissionName).AsQueryable();

                if (dto.Name != null)
                {
                    // Contains matches a substring of the role name, so a filter of "adm" also
                    // matches "Sysadmin".
                    queryData = queryData.Where(r => r.Name.Contains(dto.Name));
                }
                if (!string.IsNullOrEmpty(dto.SortBy) && dto.Order != SortOrder.None)
                {
                    // When Order is Desc, roles are sorted by Name descending; otherwise they are
                    // sorted ascending. A SortBy value other than "name" leaves the query
                    // unsorted.
                    var ascending = dto.Order == SortOrder.Desc;
                    queryData = dto.SortBy switch
                    {
                        "name" => ascending ? queryData.OrderByDescending(query => query.Name) : queryData.OrderBy(query => query.Name),
                        _ => queryData,
                    };
                }
                else
                {

                    // Without an explicit sort, roles are ordered by lower-cased name, so "admin"
                    // and "Admin" sort together.
                    queryData = queryData.OrderBy(r => r.Name.ToLower());
                }

                // Fixed display order for a role's permissions, compared in lower case. A
                // permission name missing from this list gets IndexOf of -1 and therefore sorts
                // ahead of all listed ones.
                var customOrder = new List<string>
                {
                    "dashboard",
                    "templates",
                    "documents",
                    "revision/decline requests",
                    "trash",
                    "organizations",
                    "workspaces",
                    "roles and permissions",
                    "reporting",
                    "billings",
                    "profile"
                };


                // Paging is applied after ordering so that each page is a stable slice of the
                // sorted result.
                queryData = queryData.Skip(skipCount).Take(dto.PageSize);
                // Falls back to a Los Angeles timezone, a "MMM DD, YYYY" date pattern and a
                // 12-hour time pattern whenever the helper returns null.
                var UserTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
                // Get user's timezone, date format, and time format from request or user preferences
                string userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
                string userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

                // AsEnumerable runs the query at this point. The projection and the
                // customOrder.IndexOf sort then happen in memory instead of being translated to
                // SQL.
                var rolesData = queryData.AsEnumerable().Select(r => new RoleFilterViewDto
                {
                    RoleId = r.Id,
                    RoleName = r.Name,
                    CreatedAt = r.CreatedAt,
                    Permissions = r.Permissions.Select(p => new RoleFilterViewPermissionsDto
                    {
                        IsView = p.IsView,
                        IsCreate = p.IsCreate,
                        IsUpdate = p.IsUpdate,
                        PermissionNameId = p.PermissionNameId,
                        IsDelete = p.IsDelete,
                        PermissionName = p.PermissionName.Name,
                        Id = p.Id
                    }).OrderBy(p => customOrder.IndexOf(p.PermissionName.ToLower())).ToList()
                }).ToList();

                // The raw UTC CreatedAt is kept alongside three formatted strings: date and time,
                // date only, and time only. All three are null when CreatedAt is null.
                var formattedRoleDTOs = rolesData.Select(r =>
                {
                    // Convert DateTime from UTC to User's Local Time
                    DateTime? formattedCreatedAt = r.CreatedAt != null
                        ? _timezoneHelper.ConvertToLocalTime(r.CreatedAt.Value, UserTimezone)
                        : (DateTime?)null;

                    return new
                    {
                        roleId = r.RoleId,
                        roleName = r.RoleName,
                        createdAt = r.CreatedAt,
                        permissions = r.Permissions,
                        formattedCreatedAt = formattedCreatedAt.HasValue
                        ? formattedCreatedAt.Value.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat)
                        : null,
                        formattedCreatedDate = formattedCreatedAt.HasValue
                        ? formattedCreatedAt.Value.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat))
                        : null,
                        formattedCreatedTime = formattedCreatedAt.HasValue
                        ? formattedCreatedAt.Value.ToString(userTimeFormat)
                        : null

                    };
                }).ToList();

                // Counts with the same owner and name filter as the page query but without paging,
                // so totalCount covers every page.
                int totalCount = await dbContext.Roles.CountAsync(x => x.UserId == parentId && (dto.Name == null || x.Name.Contains(dto.Name)));
                // For example, totalCount 25 with skip 20 and size 10 gives 25 > 30, which is
                // false, so this is the last page. pageCount for the same numbers is ceil(25/10) =
                // 3.
                bool hasNextPage = totalCount > skipCount + dto.PageSize;
                bool hasPreviousPage = dto.PageNo > 0;

                var diction = new
                {
                    hasNextPage,
                    fromPage = dto.PageNo,
                    hasPreviousPage,
                    totalCount,
                    pageCount = (int)Math.Ceiling((double)totalCount / dto.PageSize),
                    data = formattedRoleDTOs
                };

                return Ok(diction);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }
        /// <summary>
        /// Looks up one permission by role id, matching AccessId against PermissionNameId. The
        /// lookup runs synchronously and returns the raw entity, or 404 when there is no match.
        /// </summary>
        public async Task<ActionResult<Permission>> GetRolePermission(GetRolePermission dt)
        {
            var permission = dbContext.Permissions.FirstOrDefault(r => r.RoleId == dt.RoleId && r.PermissionNameId == dt.AccessId);
            if (permission == null)
            {
                return NotFound(new Response<string>("Data not  found"));
            }
            return permission;

        }
        /// <summary>
        /// Includes the role's permissions but not their PermissionName entities, so each
        /// permission carries only its name id.
        /// </summary>
        public async Task<ActionResult<Role>> GetroleByIdAsync(int id)
        {
            var role = dbContext.Roles.Include(r => r.Permissions).FirstOrDefault(r => r.Id == id);
            if (role == null)
            {
                return NotFound(new Response<string>("No such role  found"));
            }
            else
            {
                return role;
            }
        }

        /// <summary>
        /// Rebuilds a role's permission set from a list of permission-name ids. It reports its
        /// outcome as a ResponseType with a status code (404, 409, 200 or 500) rather than as an
        /// HTTP result.
        /// </summary>
        public async Task<ResponseType> UpdateMainRoleData(int roleId, [FromBody] UpdateRoleMainDataDto mainDataDto)
        {
            try
            {
                var role = await dbContext.Roles.FindAsync(roleId);
                if (role == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No such role found with the provided id."
                    };
                }
                // The new name is only assigned to the tracked entity here; it is written to the
                // database only if SaveChangesAsync is reached.
                role.Name = mainDataDto.Name;
                if (mainDataDto.PermissionNameId == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 409,
                        Message = "Invalid permission, Please provide at least one permission for the role."
                    };
                }
                // Deletes the permissions whose name id is not in the new list. For example,
                // existing {1,2,3} with a request of {2,4} removes 1 and 3, keeps 2 and adds 4.
                var removedPermissions = await dbContext.Permissions.Where(p => p.RoleId == role.Id && !mainDataDto.PermissionNameId.Contains(p.PermissionNameId)).ToListAsync();
                if (removedPermissions != null)
                {
                    dbContext.Permissions.RemoveRange(removedPermissions);
                }
                foreach (var permissionId in mainDataDto.PermissionNameId)
                {
                    // Each id triggers its own database query, run against rows as they were
                    // before this call, because nothing has been saved yet.
                    var existingpermission = await dbContext.Permissions.FirstOrDefaultAsync(p => p.PermissionNameId == permissionId && p.RoleId == role.Id);
                    if (existingpermission == null)
                    {
                        // A newly granted permission is view-only; the create, update and delete
                        // flags start as false.
                        var permission = new Permission
                        {
                            IsView = true,
                            IsCreate = false,
                            IsUpdate = false,
                            IsDelete = false,
                            PermissionNameId = permissionId,
                            RoleId = role.Id
                        };
                        dbContext.Permissions.Add(permission);
                    }
                    else
                    {
                        // The tracked permission is removed and a new entity with the same Id is
                        // added. The new entity copies the create, update and delete flags and
                        // forces IsView to true.
                        var existing = existingpermission;
                        dbContext.Permissions.Remove(existingpermission);

                        var permission = new Permission
                        {
                            Id = existing.Id,
                            IsCreate = existing.IsCreate,
                            IsUpdate = existing.IsUpdate,
                            IsDelete = existing.IsDelete,
                            IsView = true,
                            PermissionNameId = existing.PermissionNameId,
                            RoleId = role.Id
                        };
                        dbContext.Permissions.Add(permission);
                    }
                }
                // The removals, replacements and additions are all written in this one save.
                await dbContext.SaveChangesAsync();
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Role updated successfully."
                };
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by the save, is reported as a 500 with the
                // exception message.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }

        }
        /// <summary>
        /// Upserts full permission flags from the DTO and then drops the permissions that are not
        /// listed in it. Returns 400 when Permissions is null.
        /// </summary>
        public async Task<ActionResult> UpdateRoleAsync(int id, [FromBody] CreateRoleDto roleDTO)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The permissions are loaded with the role so that the tracked collection can be
            // edited in place.
            var role = await dbContext.Roles
                .Include(r => r.Permissions)
                .FirstOrDefaultAsync(r => r.Id == id);

            if (role == null)
            {
                return NotFound(new Response<string>("Role not found"));
            }

            role.Name = roleDTO.Name;
            if (roleDTO.Permissions == null)
            {
                return BadRequest(new Response<string>("Add at least one permission for the role"));
            }
            else
            {
                // Matches permissions by PermissionNameId. A match is updated in place, with its
                // CreatedAt reset to now; a new name id adds a permission that uses the caller's
                // flags, including IsView.
                foreach (var permissionDto in roleDTO.Permissions)
                {
                    var permission = role.Permissions
                        .FirstOrDefault(p => p.PermissionNameId == permissionDto.PermissionNameId);

                    if (permission != null)
                    {
                        permission.IsDelete = permissionDto.IsDelete;
                        permission.IsCreate = permissionDto.IsCreate;
                        permission.IsUpdate = permissionDto.IsUpdate;
                        permission.IsView = permissionDto.IsView;
                        permission.CreatedAt = DateTime.UtcNow;
                        permission.PermissionNameId =permissionDto.PermissionNameId;

                    }
                    else
                    {
                        role.Permissions.Add(new Permission
                        {
                            IsCreate = permissionDto.IsCreate,
                            IsUpdate = permissionDto.IsUpdate,
                            IsView = permissionDto.IsView,
                            CreatedAt = DateTime.UtcNow,
                            IsDelete = permissionDto.IsDelete,
                            PermissionNameId = permissionDto.PermissionNameId
                        });
                    }
                }
            }

            var permissionsToRemove = new List<Permission>();

            // Permissions added in the loop above are always found in the DTO, so only existing
            // permissions that are absent from the request are collected here.
            foreach (var existingPermission in role.Permissions)
            {
                var dtoPermission = roleDTO.Permissions
                    .FirstOrDefault(p => p.PermissionNameId == existingPermission.PermissionNameId );

                if (dtoPermission == null)
                {
                    permissionsToRemove.Add(existingPermission);
                }
            }

            // Removal happens in a separate pass, because removing items from role.Permissions
            // while enumerating it would throw.
            foreach (var permissionToRemove in permissionsToRemove)
            {
                role.Permissions.Remove(permissionToRemove);
            }

            // One save persists the rename, the flag updates, the additions and the removals
            // together.
            await dbContext.SaveChangesAsync();

            return Ok(new Response<string>("Role updated successfully"));
        }
    }
}
