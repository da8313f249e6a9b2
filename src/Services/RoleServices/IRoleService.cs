/*
 * Declares role management with permission lookups. Results mix MVC action results with a
 * ResponseType wrapper. Create and list are scoped by the acting user's id.
 */
using AutoMapper;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.RoleDto;
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.src.Models;
using Microsoft.AspNetCore.Mvc;
using e_signature_dotnet.Utils;
using e_signature_dotnet.DTO;

namespace e_signature_dotnet.src.Services.RoleServices
{
    public interface IRoleService
    {
        Task<IActionResult> CreateRoleAsync(int userId, [FromBody] CreateRoleDto role);
        Task<ActionResult<IEnumerable<GetRoleDto>>> GetRoleAsync(int userId, WorkspaceViewDto dto);
        Task<ActionResult> UpdateRoleAsync(int id, [FromBody] CreateRoleDto roleDTO);
        Task<IActionResult> DeleteRoleAsync([FromBody] int id);
        Task<ActionResult<Role>> GetroleByIdAsync(int id);
        /// <summary>
        /// The parameter type shares its name with this method.
        /// </summary>
        Task<ActionResult<Permission>> GetRolePermission(GetRolePermission dt);
        Task<ActionResult<IEnumerable<PermissionName>>> GetPermissionNameAsync();
        /// <summary>
        /// Updates only the role's main data. UpdateRoleAsync instead takes a full CreateRoleDto.
        /// </summary>
        Task<ResponseType> UpdateMainRoleData(int roleId, [FromBody] UpdateRoleMainDataDto mainDataDto);
    }
}
