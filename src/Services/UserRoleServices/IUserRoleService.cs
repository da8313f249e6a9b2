/*
 * Declares create, read, update and delete over UserRole entities, which are passed and returned
 * directly rather than as DTOs.
 */
using e_signature_dotnet.src.Models;
using Microsoft.AspNetCore.Mvc;
using System.Dynamic;

namespace e_signature_dotnet.src.Services.UserRoleServices
{
    public interface IUserRoleService
    {
        Task<ActionResult<IEnumerable<UserRole>>> GetUserRolesAsync();
        Task<UserRole> GetUserRoleByIdAsync(int userRoleId);
        Task<IActionResult> CreateUserRoleAsync([FromBody] UserRole userRole);

        Task<IActionResult> UpdateUserRoleAsync([FromBody] UserRole userRole);
        /// <summary>
        /// Bulk delete returns an ExpandoObject, whose members are added at run time.
        /// </summary>
        Task<ExpandoObject> DeleteUserRoleAsync([FromBody] List<int> ids);
    }
}
