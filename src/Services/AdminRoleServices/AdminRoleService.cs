/*
 * Manages admin roles and their permissions through an EF Core DatabaseContext: it lists a user's
 * roles with paging, fetches one role, and creates, updates and deletes roles. Deleting or
 * updating a role also removes that role's Permission rows. Deletion is refused while any User
 * still holds the role's RoleId. The class derives from ControllerBase, so most methods return Ok,
 * NotFound or BadRequest results directly, while DeleteRoles returns an ExpandoObject carrying
 * StatusCode and Message. Creation saves the Role before adding permissions, so its generated Id
 * exists when the Permission rows are built.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.RoleDto;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;

namespace e_signature_dotnet.src.Services.AdminRoleServices
{
    public class AdminRoleService : ControllerBase, IAdminRoleService
    {

        /// <summary>
        /// All reads, tracked removals and SaveChangesAsync calls go through this one context, so
        /// removals queued earlier in a method are committed by that method's later save.
        /// </summary>
        private readonly DatabaseContext _dbContext;
        private readonly IConfiguration _configuration;
        public AdminRoleService(DatabaseContext dbContext, IConfiguration configuration)
        {
            _dbContext = dbContext;
            _configuration = configuration;

        }


        #region DeleteRoles
        /// <summary>
        /// Walks the ids in order and returns 409 Conflict at the first id that any User still
        /// references. That return happens before SaveChangesAsync, so removals queued for earlier
        /// ids are not saved by this method. For example, with ids [3, 5] and a user on role 5,
        /// role 3 is still present afterwards. Ids with no matching role are skipped without error.
        /// </summary>
        public async Task<ExpandoObject> DeleteRoles(List<int> ids)
        {
            try
            {
                dynamic response = new ExpandoObject();
                foreach (var id in ids)
                {
                    Role? roletest = await _dbContext.Roles.FindAsync(id);
                    User? user = await _dbContext.Users.Where(u => u.RoleId == id).FirstOrDefaultAsync();

                    if (user != null)
                    {
                        response.StatusCode = (int)HttpStatusCode.Conflict;
                        response.Message = "Assigned roles cannot be deleted.";

                        return response;
                    }
                    if (roletest != null)
                    {
                        // The role's permissions are queued for removal alongside the role itself,
                        // so a single save deletes both.
                        List<Permission> permission = await _dbContext.Permissions.Where(p => p.RoleId == roletest.Id).ToListAsync();

                        if (permission.Count > 0)
                        {
                            _dbContext.Permissions.RemoveRange(permission);
                        }


                        _dbContext.Roles.Remove(roletest);
                    }
                }
                // A single save commits the removals for every id in the list at once.
                await _dbContext.SaveChangesAsync();

                response.StatusCode = (int)HttpStatusCode.OK;
                // The wording depends only on the list's length. With one id, or an empty list,
                // the message is "Role deleted successfully."; with two or more, it is the plural
                // form.
                response.Message = ids.Count > 1 ? "Roles deleted successfully." : "Role deleted successfully.";

                return response;
            }
            catch (Exception)
            {
                throw;
            }

        }

        #endregion
        #region get Roles With Permissions

        /// <summary>
        /// Paging is zero-based: pageNo 2 with pageSize 10 skips 20 roles and takes 10. Each role's
        /// permissions are sorted by the position of the lowercased name in customOrder. Names
        /// absent from that list get IndexOf -1, so they sort ahead of every listed name.
        /// </summary>
        public async Task<ActionResult<IEnumerable<GetAdminRoleDto>>> GetAdminRolesAsync(int userId, int pageNo = 0, int pageSize = 10) {
        try {
    // Calculate the number of roles to skip based on the specified page number and page size
    int skipCount = pageNo * pageSize;

    // Build the query for the user's roles, including their permissions
    var rolesQuery = _dbContext.Roles
        .Where(x => x.UserId == userId)
        .Include(r => r.Permissions)
        .ThenInclude(x => x.PermissionName)
        .OrderByDescending(r => r.CreatedAt)
        .AsQueryable();

    // Define a custom order for permission names
    List<string> customOrder = new List<string> { "dashboard", "subscribers", "memberships", "staff management", "payments", "stripe settings", "profile" };



    // Apply pagination
    rolesQuery = rolesQuery.Skip(skipCount).Take(pageSize);

    // Execute the query and map the result to GetAdminRoleDto
    var roles = rolesQuery.AsEnumerable().Select(r => new GetAdminRoleDto
    {
        Id = r.Id,
        RoleName = r.Name,
        CreatedAt = r.CreatedAt,
        PermissionNameList = r.Permissions
            .Select(p => new GetPermissionsDto
            {
                PermissionId = p.Id,
                PermissionNameId = p.PermissionNameId,
                PermissionName = p.PermissionName.Name,
                IsCreate = (bool)p.IsCreate,
                IsUpdate = (bool)p.IsUpdate,
                IsDelete = (bool)p.IsDelete,
                IsView = (bool)p.IsView
            })
            .OrderBy(p => customOrder.IndexOf(p.PermissionName.ToLower()))
            .ToList()
    }).ToList();

    // Retrieve total count of roles (before pagination)
    int totalRoles = await _dbContext.Roles
        .Where(x => x.UserId == userId)
        .CountAsync();

    // Determine if there is next page or previous page
    bool isNext = totalRoles > (skipCount + pageSize);
    // Worked example: totalRoles 25, pageNo 1 and pageSize 10 give skip 10. Then 25 > 20 makes
    // isNext true, and isPrevious is true because pageNo > 0.
    bool isPrevious = pageNo > 0;
    // Rounds up so a partial last page still counts: 25 roles at 10 per page gives Ceiling(2.5) =
    // 3 pages.
    int pages = (int)Math.Ceiling((double)totalRoles / pageSize);

    // Construct the response object
    var response = new
    {
        isNextPage = isNext,
        isPreviousPage = isPrevious,
        totalRecords = totalRoles,
        totalPages = pages,
        pageNumber = pageNo,
        pageSize = pageSize,
        rolesList = roles.OrderByDescending(x => x.CreatedAt)
    };

    // Return the response with the list of roles and count
    return Ok(response);
}
  catch (Exception ex)
            {
                // Any exception from the query or the mapping is turned into a 400 response
                // carrying only the exception message.
                return BadRequest(ex.Message);
            }
        }


        /// <summary>
        /// Returns null when no role has this id. Permissions are loaded in a second query filtered
        /// by RoleId. Unlike the list method, this leaves PermissionId and CreatedAt unset and
        /// applies no custom ordering.
        /// </summary>
        public async Task<GetAdminRoleDto> GetAdminRoleByIdAsync(int roleId)
        {
            // Retrieve role data from the database
            var role = await _dbContext.Roles.Where(x => x.Id == roleId).FirstOrDefaultAsync();
            if (role == null)
            {
                return null;
            }

            // Map role data to GetAdminRoleDto
            var roleDTO = new GetAdminRoleDto
            {
                Id = role.Id,
                RoleName = role.Name,
                PermissionNameList = _dbContext.Permissions
                   .Include(z => z.PermissionName)
                   .Where(p => p.RoleId == role.Id)
                   .Select(y => new GetPermissionsDto
                   {
                       PermissionNameId = y.PermissionNameId,
                       PermissionName = y.PermissionName.Name,
                       IsCreate = y.IsCreate,
                       IsUpdate = y.IsUpdate,
                       IsDelete = y.IsDelete,
                       IsView = y.IsView
                   }).ToList()
            };

            return roleDTO;
        }
        #endregion
        #region Create/Update/Delete Role
        /// <summary>
        /// The role is saved first so that roleObj.Id is generated before the permission rows
        /// reference it. Each id in PermissionIdList becomes one view-only permission: IsView is
        /// true and the create, update and delete flags are false.
        /// </summary>
        public async Task<IActionResult> CreateAdminRoleAsync([FromBody] CreateAdminRoleDto role, int userId)
        {
            Role roleObj = new()
            {
                Name = role.Name,
                UserId = userId,
                CreatedAt = DateTime.UtcNow
            };
            _dbContext.Roles.Add(roleObj);
            await _dbContext.SaveChangesAsync();

            // Create permissions based on the provided IDs in role.PermissionIdList
            IEnumerable<Permission> permissions = role.PermissionIdList.Select(x => new Permission
            {
                PermissionNameId = x,
                RoleId = roleObj.Id,
                IsCreate = false,
                IsDelete = false,
                IsUpdate = false,
                IsView = true,
                CreatedAt = DateTime.UtcNow,
            });
           
            _dbContext.Permissions.AddRangeAsync(permissions);
            await _dbContext.SaveChangesAsync();

            return Ok(new { Message = "Role created successfully.", Role = roleObj});
        }
       /// <summary>
       /// Replaces the role's permissions wholesale. The name change is saved first, then all
       /// existing permission rows for the role are removed, then one row is inserted per
       /// PermissionIdList entry with the flags the caller supplied. The response echoes the
       /// incoming DTO, not the saved entity.
       /// </summary>
       public async Task<IActionResult> UpdateAdminRoleAsync(int Id, [FromBody] UpdateAdminRoleDto role)
{
    

    var roleObj = await _dbContext.Roles
        .Where(x => x.Id == Id)
        .FirstOrDefaultAsync();

    if (roleObj == null)
    {
        return NotFound(new { Message = "Role not found." });
    }

    // Update role details
    roleObj.Name = role.Name;
    roleObj.UpdatedAd = DateTime.UtcNow;

    _dbContext.Roles.Update(roleObj);
    await _dbContext.SaveChangesAsync();

    // Delete existing permissions
    var existingPermissions = await _dbContext.Permissions
        .Where(x => x.RoleId == Id)
        .ToListAsync();

    // Skipping the removal when the role has no permissions avoids an extra save call.
    if (existingPermissions.Count > 0)
    {
        _dbContext.Permissions.RemoveRange(existingPermissions);
        await _dbContext.SaveChangesAsync();
    }

    // Create new permissions based on the provided roles
    var permissions = role.PermissionIdList.Select(x => new Permission
        {
            PermissionNameId = x.PermissionNameId,
            RoleId = roleObj.Id,
            IsCreate = x.IsCreate,
            IsDelete = x.IsDelete,
            IsUpdate = x.IsUpdate,
            IsView = x.IsView,
            CreatedAt = DateTime.UtcNow,
            UpdatedAd = DateTime.UtcNow,
        }).ToList();
    

    _dbContext.Permissions.AddRangeAsync(permissions);
    await _dbContext.SaveChangesAsync();

    return Ok(new { Message = "Role Updated Successfully.", Role = role });
}

/// <summary>
/// Single-id variant of DeleteRoles. A missing role yields 404, while a role still assigned to a
/// user yields a 200 OK whose message explains the refusal, instead of a 409.
/// </summary>
public async Task<IActionResult> DeleteAdminRoleAsync([FromBody] int id)
{
    var roleObj = await _dbContext.Roles.FindAsync(id);
    if (roleObj == null)
    {
        return NotFound(new { Message = "No such admin role  found" });
    }

    var user = await _dbContext.Users.Where(u => u.RoleId == id).FirstOrDefaultAsync();
    if (user != null)
    {
        return Ok(new { Message = "Assigned roles cannot be deleted." });
    }

    // As in DeleteRoles, the permissions are queued before the role, and the one SaveChangesAsync
    // below commits both.
    var permission = await _dbContext.Permissions.Where(x => x.RoleId == id).ToListAsync();
    if (permission.Count > 0)
    {
        _dbContext.Permissions.RemoveRange(permission);
    }

    _dbContext.Roles.Remove(roleObj);
    await _dbContext.SaveChangesAsync();

    return Ok(new { Message = "Admin Role deleted successfully" });
}
        #endregion
    }

}
