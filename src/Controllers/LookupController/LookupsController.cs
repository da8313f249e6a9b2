/*
 * Serves an authorized lookup that returns permission names for either the admin side or the user
 * side, chosen by the IsAdmin query flag. The rows are sorted into a fixed display order and
 * reduced to Id and Name pairs.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.DTO.LookupsDto;
using e_signature_dotnet.src.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using static e_signature_dotnet.Utils.StaticData;

namespace e_signature_dotnet.src.Controllers.LookupController {
    [Route("api/lookups")]
    [ApiController]
    [Authorize]
    public class LookupsController(DatabaseContext context) : ControllerBase {
        private readonly DatabaseContext _context = context;

        [HttpGet("permissionsName")]
        public async Task<ActionResult<IEnumerable<LookupDto>>> GetPermissions(bool IsAdmin) {
            try {
                // ToListAsync runs the filter in the database, so the custom ordering below runs
                // in memory on the loaded list.
                List<PermissionName> permissionName = await _context
                .PermissionNames.Where(x => (x.IsAdmin == IsAdmin))
                .ToListAsync();
                if (permissionName.Count > 0) {
                    if (IsAdmin) {
                        var customOrder = new List<string> { "dashboard", "subscribers", "memberships", "staff management", "payments", "stripe settings", "profile" };
                        // Each name's position in customOrder, compared in lower case, decides the
                        // sort; an unlisted name gets IndexOf -1 and so sorts ahead of "dashboard"
                        // at index 0.
                        return Ok(permissionName.OrderBy(x => customOrder.IndexOf(x.Name.ToLower())).Select(x => new LookupDto {
                            Id = x.Id,
                            Name = x.Name
                        }).ToList());
                    }
                    // The user side has its own ordering list, used whenever IsAdmin is false.
                    var customOrderUser = new List<string> { "dashboard", "templates", "documents", "revision/decline requests", "trash", "organizations", "workspaces", "roles and permissions", "reporting", "billings", "profile" };
                    return Ok(permissionName.OrderBy(x => customOrderUser.IndexOf(x.Name.ToLower())).Select(x => new LookupDto {
                        Id = x.Id,
                        Name = x.Name
                    }).ToList());
                }
                // An empty result still answers 200 OK, carrying a message object rather than an
                // empty list.
                return Ok(new MessageResponse<string>("No Record Found"));
            }
            catch (Exception) {
                throw;
            }
        }
    }
}
