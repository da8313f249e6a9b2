/*
 * Exposes team management over HTTP under /api/teams and passes each request to a team service, or
 * to the team repository for email resends. Each action copies the status code from the service's
 * response onto the HTTP reply, so the service decides success or failure. Except for the resend
 * action, an exception is caught and returned as a response object whose body carries 500 and the
 * exception message. Only Create checks input here, and only that the workspace list is not empty.
 */
using e_signature_dotnet.DTO;
using e_signature_dotnet.DTO.TeamDtos;

using e_signature_dotnet.Utils;
using e_signature_dotnet.Repositories.TeamRepos;
using e_signature_dotnet.Services.TeamServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Controllers.Teams
{
    [ApiController]
    [Route("/api/teams")]
    [Authorize(Roles = "User,User Staff")]
    public class TeamController : ControllerBase
    {
        private readonly ITeamService _service;
        private readonly ITeamRepo _repo;
        public TeamController(ITeamService service, ITeamRepo repo) {
            _service = service;
            _repo = repo;
        }

        [HttpPost("get-teams")]
        public async Task<dynamic> GetAll(ViewManagementUserDto dto)
        {
            try {
                var response = await _service.GetAll(dto);
                // The HTTP status mirrors the service's own StatusCode, so the service can return
                // 404 or 400 without the controller inspecting the result.
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex) {
                // The body holds 500 in its StatusCode field along with the raw exception message.
                return new ResponseType {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }
        }
        [HttpGet("DDL")]
        public async Task<dynamic> GetDDLData() {
            try {
                var response = await _service.GetDDLData();
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex) {
                return new ResponseType { 
                    StatusCode = 500, 
                    Message = ex.Message, 
                };
            }
        }

        /// <summary>
        /// The int constraint means a non-numeric id never matches this route.
        /// </summary>
        [HttpGet("{id:int}")]
        public async Task<dynamic> GetOne(int id) {
            try
            {
                var response = await _service.GetOne(id);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }
        }


        [HttpPost]
        public async Task<dynamic> Create(CreateTeamDto createTeamDto) {
            try {
                // Both a missing list and an empty one are rejected before the service is called;
                // for example, WorkspacesIDs = [] yields 400 with one error under the key
                // "WorkspacesIDs".
                if (createTeamDto.WorkspacesIDs == null || createTeamDto.WorkspacesIDs.Count == 0)
                {
                    var errorDictionary = new Dictionary<string, string[]>
                    {
                        { "WorkspacesIDs", new[] { "Workspaces cannot be null or empty." } }
                    };

                    // This is an anonymous object, not a ResponseType, so the body's shape differs
                    // from the other error replies.
                    var errorResponse = new
                    {
                        Errors = errorDictionary,
                        Message = "One or more validation errors occurred."
                    };

                    // Return errors in the same format
                    return BadRequest(errorResponse);
                }
                var response = await _service.Create(createTeamDto);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex) {
                return new ResponseType {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }
        }

        [HttpPost("update-status")]
        public async Task<dynamic> UpdateUserStatus(UpdateUserStatusDto updateUserStatusDto)
        {
            try
            {
                var response = await _service.UpdateUserStatus(updateUserStatusDto);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }
        }

            /// <summary>
            /// Id is a simple type, so ApiController binding reads it from the query string rather
            /// than the body. Unlike the other actions, this one has no try/catch and calls the
            /// repository directly instead of the service.
            /// </summary>
            [HttpPost("resend-email")]

            public async Task<dynamic> ResendEmail(int Id)
            {
                var response = await _repo.ResendEmail(Id);
                return StatusCode(response.StatusCode, response);
            }

        /// <summary>
        /// The id comes from the route and the DTO from the request body.
        /// </summary>
        [HttpPut("{id:int}")]
        public async Task<dynamic> Update(UpdateTeamDto updateTeamDto, int id) {
            try {
                var response = await _service.Update(updateTeamDto, id);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex) {
                return new ResponseType {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }
        }

        /// <summary>
        /// The list of ids is a complex type, so it is bound from the request body; the service
        /// receives the whole list in a single call.
        /// </summary>
        [HttpDelete]
        public async Task<dynamic> Delete(List<int> ids)
        {
            try
            {
                var response = await _service.Delete(ids);
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }
        }

        [HttpGet("list")]
        public async Task<dynamic> GetUsersList() {
            try
            {
                var response = await _service.GetUsersList();
                return StatusCode(response.StatusCode, response);
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.Message,
                };
            }
        }

       
    }
}
