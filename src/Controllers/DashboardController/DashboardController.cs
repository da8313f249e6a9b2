/*
 * Serves dashboard data for authenticated users, from stats and renewals to workspace chats,
 * activities and card ordering. Every action forwards its route, query or body values to the
 * dashboard service and mirrors the result's StatusCode as the HTTP status, returning the result
 * as the body.
 */
using System.ComponentModel.DataAnnotations;
using e_signature_dotnet.src.DTO.DashboardDto;
using e_signature_dotnet.Services.DashboardServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Controllers.DashboardController
{
    [Authorize]
    [Route("api/dashboard/")]
    [ApiController]
    public class DashboardController : ControllerBase
    {
        private readonly IDashboardServices _dashboardServices;

        public DashboardController(IDashboardServices dashboardServices)
        {
            _dashboardServices = dashboardServices;
        }

        [HttpGet]
        public async Task<object> GetDashBoardStats([Required] string type, DateTime? from, DateTime? to)
        {
            var result = await _dashboardServices.GetDashBoardStats(type, from, to);
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("renewals")]
        public async Task<object> GetRenewalsAsync()
        {
            var result = await _dashboardServices.GetRenewalsAsync();
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("chats/{activeWorkspaceId}")]
        public async Task<object> GetDashBoardChats([FromRoute] int activeWorkspaceId)
        {
            // The workspace id comes from the route, e.g. chats/7 passes 7.
            var result = await _dashboardServices.GetDashBoardChats(activeWorkspaceId);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Deleting a message is exposed as a GET, so a plain GET request to this route triggers
        /// the removal.
        /// </summary>
        [HttpGet("remove-chat/{messageId}")]
        public async Task<object> RemoveChat([FromRoute] int messageId)
        {
            var result = await _dashboardServices.RemoveChat(messageId);
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("all-activities")]
        public async Task<object> GetActivities()
        {
            // No parameters are passed; which activities are returned is decided inside the
            // service.
            var result = await _dashboardServices.GetActivities();
            return StatusCode(result.StatusCode, result);
        }

        [HttpPut("{orgId}")]
        public async Task<object> UpdateCardIndexing(int orgId, List<UpdateCardIndexingDto> dto)
        {
            var result = await _dashboardServices.UpdateCardIndexing(orgId, dto);
            return StatusCode(result.StatusCode, result);
        }
    }
}
