using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace e_signature_dotnet.src.Services.UserRoleServices;

public class UserRoleService : ControllerBase, IUserRoleService
{
    private readonly DatabaseContext _dbContext;
    private readonly IConfiguration _configuration;

    /// <summary>
    /// Initializes a new instance of the <see cref="UserRoleService"/> class.
    /// </summary>
    /// <param name="dbContext">The database context.</param>
    /// <param name="configuration">The configuration.</param>
    public UserRoleService(DatabaseContext dbContext, IConfiguration configuration)
    {
        _dbContext = dbContext;
        _configuration = configuration;
    }

    /// <summary>
    /// Gets the user roles asynchronous.
    /// </summary>
    /// <returns>The list of user roles.</returns>
    public async Task<ActionResult<IEnumerable<UserRole>>> GetUserRolesAsync()
    {
        var userRolesArray = await _dbContext.UserRole.ToListAsync();

        return userRolesArray;
    }

    /// <summary>
    /// Gets the user role by identifier asynchronous.
    /// </summary>
    /// <param name="userRoleId">The user role identifier.</param>
    /// <returns>The user role.</returns>
    public async Task<UserRole> GetUserRoleByIdAsync(int userRoleId)
    {
        var userRole = await _dbContext.UserRole.Where(x => x.Id == userRoleId).FirstOrDefaultAsync();

        return userRole;
    }

    /// <summary>
    /// Creates the user role asynchronous.
    /// </summary>
    /// <param name="userRole">The user role.</param>
    /// <returns>The action result.</returns>
    public async Task<IActionResult> CreateUserRoleAsync([FromBody] UserRole userRole)
    {
        _dbContext.UserRole.Add(userRole);
        await _dbContext.SaveChangesAsync();

        return Ok(new { Message = "Role created successfully.", UserRole = userRole});
    }

    /// <summary>
    /// Updates the user role asynchronous.
    /// </summary>
    /// <param name="userRole">The user role.</param>
    /// <returns>The action result.</returns>
    public async Task<IActionResult> UpdateUserRoleAsync([FromBody] UserRole userRole)
    {
        // Update marks every column of the given role as modified, so fields missing from the
        // request body are written as their defaults.
        _dbContext.UserRole.Update(userRole);
        await _dbContext.SaveChangesAsync();

        return Ok(new { Message = "Role updated successfully.", UserRole = userRole });
    }

    /// <summary>
    /// Deletes the user role asynchronous.
    /// </summary>
    /// <param name="ids">The user role identifiers.</param>
    /// <returns>The response with status code and message.</returns>
    public async Task<System.Dynamic.ExpandoObject> DeleteUserRoleAsync([FromBody] List<int> ids)
    {
        // Nothing is saved until every id passes the assignment check, so a 409 for any id leaves
        // all roles and permissions in the batch untouched, including those already marked for
        // removal.
        try
        {
            dynamic response = new System.Dynamic.ExpandoObject();

            foreach (var id in ids)
            {
                var roletest = await _dbContext.Roles.FindAsync(id);
                
                // An id whose role is assigned to any user stops the whole batch here and returns
                // 409, even if earlier ids were deletable.
                User? user = await _dbContext.Users.Where(u => u.RoleId == id).FirstOrDefaultAsync();

                if (user != null)
                {
                    response.StatusCode = 409;
                    response.Message = "Assigned roles cannot be deleted.";
                    return response;

                }
                // An id with no matching role is skipped without error, so a list of unknown ids
                // still reports success.
                if (roletest != null)
                {
                    var permissionTest = await _dbContext.Permissions.Where(p => p.RoleId == roletest.Id).ToListAsync();

                    if (permissionTest.Count > 0)
                    {
                        // Permissions are marked for removal together with their role so both go
                        // out in the single save below.
                        _dbContext.Permissions.RemoveRange(permissionTest);
                    }

                    _dbContext.Roles.Remove(roletest);
                }
            }

            // One save commits every removal in the batch; an empty id list saves nothing yet
            // still returns 200.
            await _dbContext.SaveChangesAsync();
            response.StatusCode = 200;
            // The plural message is chosen by the number of ids sent, not the number of roles
            // actually removed.
            response.Message = ids.Count > 1 ? "Roles deleted successfully." : "Role deleted successfully.";
            return response;

        }
        catch (Exception)
        {
            throw;
        }
    }
}
