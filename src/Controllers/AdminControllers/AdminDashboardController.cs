/*
 * Exposes one authenticated GET endpoint that passes an optional type filter to the admin
 * dashboard service and replies with that service's result.
 */
using System.ComponentModel.DataAnnotations;
using e_signature_dotnet.src.Services.AdminDashboardServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Controllers.AdminControllers
{
    [Route("api/admin-dashboard")]
    [ApiController]
    [Authorize]
    public class AdminDashboardController : ControllerBase
    {
        private readonly IAdminDashboardService _adminDashboardService;

        public AdminDashboardController(IAdminDashboardService adminDashboardService)
        {
            _adminDashboardService = adminDashboardService;
        }

        [HttpGet]
        public async Task<object> DashBoardsStats(string? type)
        {
            var res = await _adminDashboardService.DashBoardsStats(type);
            // The HTTP status copies res.StatusCode, so the service alone decides success or
            // failure and the body is the full result.
            return StatusCode(res.StatusCode, res);
        }
    }
}
