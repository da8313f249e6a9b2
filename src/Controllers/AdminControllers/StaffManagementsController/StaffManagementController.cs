/*
 * Handles staff-member listing, lookup, creation, update and deletion for authenticated callers,
 * mostly by passing route, query and body values straight to the staff management service. Listing
 * is scoped by the caller's numeric "Uid" claim. Updating differs: it loads the User row directly
 * from the database context, copies name and role onto it, and gives that entity to the service to
 * persist. Bulk delete wraps the service call so an exception becomes a ResponseType carrying 500.
 */
using System.ComponentModel.DataAnnotations;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.StaffManagementDto;
using e_signature_dotnet.src.Services.StaffManagementServices;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Controllers.AdminControllers.StaffManagementsController
{
    [Route("api")]
    [ApiController]
    [Authorize]
    public class StaffManagementController : Controller
    {
        private readonly DatabaseContext _context;
        private readonly IStaffManagementService _staffManagementService;
        public StaffManagementController(DatabaseContext context,

        IStaffManagementService staffManagementService)
        {
            _context = context;
            _staffManagementService = staffManagementService;
        }

        [HttpGet("staffManagement")]
        public async Task<ActionResult<IEnumerable<GetStaffManagementDto>>> GetStaffManagementList(int pageNo = 0, int pageSize = 10)
        {
            var claim = this.HttpContext.User.FindFirst("Uid");
            // The caller's id comes from the "Uid" claim; int.Parse throws on a non-numeric value.
            var uid = int.Parse(claim.Value);

            var staffManagementList = await _staffManagementService.GetStaffManagementListAsync(uid, pageNo, pageSize);
            return staffManagementList;
        }

        [HttpGet("staffManagement/{id}")]
        public async Task<ActionResult<GetStaffManagementDto>> GetStaffManagementById(int id)
        {
            var staff = await _staffManagementService.GetStaffManagementByIdAsync(id);

            return staff;
        }

        [HttpPost("staffManagement")]
        public async Task<IActionResult> CreateStaffManagment([FromBody] CreateStaffManagmentDto request)
        {
            var result = await _staffManagementService.CreateStaffManagementAsync(request);
            return result;
        }


        [HttpPut("staffManagement/{id}")]
        public async Task<object> UpdateRole(int id, UpdateStaffManagmentDto user)
        {
            // A missing id returns 404 before the service is called, so no update is attempted.
            User? existingUser = _context.Users.Where(x => x.Id == id).FirstOrDefault();
            if (existingUser == null) return NotFound();
            existingUser.FirstName = user.FirstName;
            existingUser.LastName = user.LastName;
            existingUser.RoleId = user.RoleId;
            // Only first name, last name and role id are copied from the request, and the update
            // time is stamped in UTC here, not by the service.
            existingUser.UpdatedAd = DateTime.UtcNow;
            var result = await _staffManagementService.UpdateStaffManagementAsync(existingUser);
            return result;
        }

        [HttpDelete("staffManagement/{id}")]
        public async Task<IActionResult> DeleteUserRole(int id)
        {
            // Deletes one record by route id, while the parameterless DELETE below removes every
            // id in the list.
            var result = await _staffManagementService.DeleteStaffManagementAsync(id);
            return result;
        }

        [HttpDelete("staffManagement")]
        public async Task<object> Delete(List<int> ids)
        {
            try
            {
                var result = await _staffManagementService.Delete(ids);
                return this.StatusCode(result.StatusCode, result);
            }
            catch (Exception e)
            {
                // The exception message is returned inside a ResponseType whose StatusCode is 500.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = e.Message,
                };
            }
        }
    }
}
