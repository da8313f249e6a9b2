/*
 * Admin role management returning MVC results directly; listing pages from pageNo 0 with 10 rows
 * by default, a single lookup may return null, and bulk deletion returns an ExpandoObject.
 */
using e_signature_dotnet.Utils;
using e_signature_dotnet.src.DTO.RoleDto; 
using Microsoft.AspNetCore.Mvc;
using System.Dynamic;

namespace e_signature_dotnet.src.Services.AdminRoleServices;

public interface IAdminRoleService
{
    Task<ActionResult<IEnumerable<GetAdminRoleDto>>> GetAdminRolesAsync(int userId, int pageNo = 0, int pageSize = 10);
    Task<GetAdminRoleDto?> GetAdminRoleByIdAsync(int roleId);
    Task<IActionResult> CreateAdminRoleAsync([FromBody] CreateAdminRoleDto role, int userId);
    Task<IActionResult> UpdateAdminRoleAsync(int Id, [FromBody] UpdateAdminRoleDto role);
    Task<IActionResult> DeleteAdminRoleAsync([FromBody] int id);
    Task<ExpandoObject> DeleteRoles(List<int> ids);
}
