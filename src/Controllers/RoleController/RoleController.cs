/*
 * Serves role endpoints under api for authenticated callers and hands the role service's results
 * back directly. Creating and listing roles first read the caller's id from the integer "Uid"
 * claim. Deletion goes through the user-role service instead and reshapes its reply. Two actions
 * share the name UpdateRole, and their routes tell them apart: PUT roles and PUT
 * update-roles/{roleId}.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.DTO.RoleDto;
using e_signature_dotnet.src.Services.RoleServices;
using e_signature_dotnet.src.Services.UserRoleServices;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using e_signature_dotnet.DTO;

namespace e_signature_dotnet.src.Controllers.RoleController
{
    [Route("api")]
    [Authorize]
    [ApiController]
    public class RoleController : Controller
    {
        private readonly DatabaseContext _context;
        private readonly IRoleService Role;
        private readonly IConfiguration _configuration;
        private readonly IUserRoleService _userRoleService;
        public RoleController(DatabaseContext context, IRoleService _Role, IConfiguration configuration, IUserRoleService userRoleService)
        {
            _context = context;
            _configuration = configuration;
            Role = _Role;
            _userRoleService = userRoleService;
        }
        [HttpPost("roles")]
        public async Task<IActionResult> CreateRole([FromBody] CreateRoleDto role)
        {

            // A missing or empty permission list gets a 400 before the claim is read. The body is
            // an errors-by-field dictionary plus a message, e.g. { errors: { Permissions: [...] },
            // message: ... }.
            if (role.Permissions == null || role.Permissions.Count == 0)
            {
                return BadRequest(new
                {
                    errors = new Dictionary<string, string[]>
                {
                    { "Permissions", new[] { "Please assign atleast one access." } }
                },
                    message = "One or more validation errors occurred."
                });
            }


            // The Uid claim must exist and parse as an int. A missing claim throws when Value is
            // read, and a non-numeric value makes int.Parse throw; this action has no catch.
            var uidClaim = HttpContext.User.FindFirst("Uid");
            int userId = int.Parse(uidClaim.Value);
            var res = await Role.CreateRoleAsync(userId, role);
            return res;
        }

        /// <summary>
        /// id is not in the route, so it is read from the query string, e.g. PUT api/roles?id=5,
        /// with the DTO taken from the body.
        /// </summary>
        [HttpPut("roles")]
        public async Task<IActionResult> UpdateRole(int id, CreateRoleDto role)
        {

            var res = await Role.UpdateRoleAsync(id, role);
            return res;
        }

        /// <summary>
        /// Listing is a POST, so the WorkspaceViewDto comes from the body, and the caller's Uid is
        /// passed along with it.
        /// </summary>
        [HttpPost("get-roles")]
        public async Task<ActionResult<IEnumerable<GetRoleDto>>> GetRole(WorkspaceViewDto dto)
        {
            var uidClaim = HttpContext.User.FindFirst("Uid");
            int userId = int.Parse(uidClaim.Value);
            var role = await Role.GetRoleAsync(userId, dto);
            return role;
        }

        [HttpGet("roles-permission")]
        public async Task<ActionResult<e_signature_dotnet.Models.Permission>> GetRolePermission([FromQuery] GetRolePermission dt)
        {
            var role = await Role.GetRolePermission(dt);
            return role;
        }

        [HttpGet("roles/{id}")]
        public async Task<ActionResult<e_signature_dotnet.Models.Role>> GetRoleById(int id)
        {
            var role = await Role.GetroleByIdAsync(id);
            return role;
        }


        /// <summary>
        /// Unlike PUT roles, this action uses the service result's StatusCode as the HTTP status.
        /// </summary>
        [HttpPut("update-roles/{roleId}")]
        public async Task<ActionResult<e_signature_dotnet.Models.Role>> UpdateRole(int roleId, UpdateRoleMainDataDto mainDataDto)
        {
            var res = await Role.UpdateMainRoleData(roleId, mainDataDto);
            return StatusCode(res.StatusCode, res);
        }

        [HttpGet("Acess-with-ids")]
        public async Task<ActionResult<IEnumerable<e_signature_dotnet.src.Models.PermissionName>>> GetPermissionName()
        {
            var PermissionName = await Role.GetPermissionNameAsync();
            return PermissionName;
        }

        /// <summary>
        /// Rejects an absent or empty id list with 400 and then deletes through the user-role
        /// service, not the role service.
        /// </summary>
        [HttpDelete("roles")]
        public async Task<IActionResult> DeleteUserRole(List<int> id)
        {
            try
            {
                // Validate input
                if (id == null || id.Count == 0)
                {
                    return BadRequest("No UserRole provided for deletion.");
                }

                // The result is dynamic, so StatusCode and Message are resolved at run time. A
                // result lacking them throws, and the catch turns that into a 500.
                dynamic result = await _userRoleService.DeleteUserRoleAsync(id);

                // Check if the status code is 409 (Conflict)
                if (result.StatusCode == 409)
                {
                    // Only 409 maps to 400 Bad Request; every other status code is answered as 200
                    // OK with the result's message.
                    return BadRequest(new { message = result.Message });
                }
                else
                {
                    // Return success message if no conflict
                    return Ok(new { message = result.Message });
                }
            }
            catch (Exception ex)
            {
                // General error response
                var response = new e_signature_dotnet.Utils.ResponseType { StatusCode = StatusCodes.Status500InternalServerError, Message = ex.Message };
                return StatusCode(response.StatusCode, new { message = response.Message });
            }
        }
    }
}
