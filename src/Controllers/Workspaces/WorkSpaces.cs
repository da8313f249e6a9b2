/*
 * Exposes workspace endpoints under api for lookup, listing, invitations, role assignment, create,
 * update, delete, status toggling and OTP checks, delegating mostly to IWorkSpaces. Several
 * actions read the caller's id from the "Uid" claim. Destructive operations take two steps: Delete
 * or VerifyRemoveAllWorkspaces sends an OTP email, and separate endpoints then accept a
 * confirmation code to remove or soft-remove. Create and update check an OTP through
 * OtpVerification before calling the service whenever the request carries one. Some actions also
 * query DatabaseContext directly to find the workspace and its organization for the email text.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.DTO.OrganizationsDto;
using e_signature_dotnet.src.DTO.WorkSpaces;
using e_signature_dotnet.src.Services.Workspaces;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using static System.Formats.Asn1.AsnWriter;
namespace e_signature_dotnet.src.Controllers.Workspaces
{
    /// <summary>
    /// Every action requires an authenticated caller.
    /// </summary>
    [Route("api")]
    [ApiController]
    [Authorize]
    public class WorkSpaces : Controller
    {
        /// <summary>
        /// The context is used directly for workspace and organization lookups in the delete,
        /// bulk-verify and update actions.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly IWorkSpaces _workspaces;
        /// <summary>
        /// Configuration supplies the FrontEndURL:URL base used to build invitation callback links.
        /// </summary>
        private readonly IConfiguration _configuration;
        private readonly IWebHostEnvironment _environment;
        public WorkSpaces(IWorkSpaces workspaces, IConfiguration configuration, DatabaseContext context, IWebHostEnvironment environment)
        {
            _context = context;
            _environment = environment;
            _configuration = configuration;
            _workspaces = workspaces;
        }


        /// <summary>
        /// This method used to get the workspaces data by id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>    
        [HttpGet("workspaces/{id}")]
        public async Task<ActionResult<e_signature_dotnet.Models.Workspace>> GetById(int id)
        {
            return await _workspaces.GetWorkSpaceByIdAsync(id);
        }

        /// <summary>
        /// This method used to get the workspaces of an organization by id.
        /// </summary>
        /// <param name="orgId"></param>
        /// <param name="dto"></param>
        /// <returns></returns>  
        [HttpPost("get-organization-workspaces/{Orgid}")]
        public async Task<object> GetByOrgId(string orgId, OrganizationGetDto dto)
        {
            // The route token {Orgid} binds to orgId because route binding ignores case. The
            // complex dto is bound from the request body.
            return await _workspaces.GetWorkSpaceByOrganizationIdAsync(orgId, dto); ;
        }

        /// <summary>
        /// This method returns all the active organization workspaces
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost("get-all-organization-workspaces")]
        public async Task<object> GetAllOrganizationWorkspaces([FromBody] DTO.WorkSpaces.GetByOrgId dto)
        {
            // The ResponseType is returned as a plain object rather than through StatusCode,
            // unlike the other ResponseType-returning actions here.
            ResponseType response;
            response = await _workspaces.GetAllOrganizationWorkspaces(dto);

            return response;
        }


        /// <summary>
        /// This method used to send an invitation for adding a user into the workspace.
        /// </summary>
        /// <param name="AddToWorkspace"></param>
        /// <returns></returns> 
        [HttpPost("send-adding-invitation")]
        public async Task<IActionResult> SendAddingInvitation(DTO.RoleDto.AssignRole AddToWorkspace)
        {
            // The callback is the configured base plus a fixed path, so a base of X yields
            // "X/auth/forgot-password/new". If the key is absent, the null concatenates as empty
            // and only the path remains.
            string frontEndURL = _configuration["FrontEndURL:URL"];
            string callbackurl = frontEndURL + "/auth/forgot-password/new";
            return await _workspaces.SendAddingInvitation(AddToWorkspace, callbackurl);

        }



        /// <summary>
        /// This method used to add a user into the workspace.
        /// </summary>
        /// <param name="AddToWorkspace"></param>
        /// <returns></returns> 
        [HttpPost("assign-role")]
        public async Task<IActionResult> AssignRole(DTO.RoleDto.AssignRole AddToWorkspace)
        {
            return await _workspaces.AddToWorkspace(AddToWorkspace);

        }


        /// <summary>
        /// This method used to get all workspaces.
        /// </summary>
        /// <returns></returns>
        [HttpGet("workspaces")]
        public async Task<ActionResult<IEnumerable<e_signature_dotnet.Models.Workspace>>> GetAllWorkSpaces()
        {
            return await _workspaces.GetWorkSpaceAsync();
        }


        /// <summary>
        /// This method used to create new workspace.
        /// </summary>
        /// <returns></returns>
        [HttpPost("workspaces")]
        public async Task<IActionResult> CreateWorkSpaceAsync([FromBody] AddWorkSpaceDto workSpaceDto)
        {
            // If the Uid claim is missing, FindFirst returns null. A non-numeric value makes
            // int.Parse throw.
            var claimsPrincipal = this.HttpContext.User;
            var IdClaim = claimsPrincipal.FindFirst("Uid");
            int Id = int.Parse(IdClaim.Value);

            // An email with no OTP is refused. Because only the empty string is excluded, a null
            // Email also counts as supplied. With both fields empty, creation goes ahead with no
            // verification.
            if (workSpaceDto.Email != "" &&  workSpaceDto.Otp == "" ) {
                return BadRequest(new { Message = "Verify email before creating workspace." });
            }

            if (workSpaceDto.Otp != "")
            {
                // OTPs are checked against the calling user's id, not against the email in the
                // request.
                bool isOtpVerified = _workspaces.OtpVerification(Id, workSpaceDto.Otp);
                if (!isOtpVerified)
                {
                    return BadRequest(new { Message = "Invalid code. Failed to verify OTP." });
                }
            }

            var workspace = await _workspaces.CreateWorkSpaceAsync(workSpaceDto, Id);
            return workspace;
        }


        /// <summary>
        /// This method used to delete the workspaces data.
        /// </summary>
        /// <param name="WorkspaceId"></param>
        /// <returns></returns>
        [HttpDelete("workspaces")]
        public async Task<IActionResult> Delete(int WorkspaceId)
        {
            // No workspace is removed here. The action emails an OTP naming the workspace and its
            // organization, and the delete-workspaces and softdelete-workspaces endpoints later
            // take a confirmation code.
            var claimsPrincipal = this.HttpContext.User;
            var IdClaim = claimsPrincipal.FindFirst("Uid");
            int UserId = int.Parse(IdClaim.Value);



            // FindAsync looks up by primary key, and the organization is fetched only for its name
            // in the email.
            e_signature_dotnet.Models.Workspace workspace = await _context.Workspaces.FindAsync(WorkspaceId);

            e_signature_dotnet.Models.Organization org = await _context.Organizations.Where(query => query.Id == workspace.OrganizationId).FirstOrDefaultAsync();


            ResponseType response = await _workspaces.SendOTPEmail(UserId, workspace.Title, org.Name);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// This method will delete a  workspace permanently
        /// </summary>
        /// <param name="Confirmcode"></param>
        /// <param name="WorkspaceId"></param>
        /// <returns></returns>
        [HttpDelete("delete-workspaces")]
        public async Task<IActionResult> delete(string Confirmcode, int WorkspaceId)
        {
            // Whether the code matches, and how the removal is carried out, is decided by the
            // service.
            return await _workspaces.DeleteWorkSpaceAsync(Confirmcode, WorkspaceId);
        }
        /// <summary>
        /// This method will soft delete a  workspace
        /// </summary>
        /// <param name="Confirmcode"></param>
        /// <param name="WorkspaceId"></param>
        /// <returns></returns>
        [HttpDelete("softdelete-workspaces")]
        public async Task<IActionResult> Softdelete(string Confirmcode, int WorkspaceId)
        {
            return await _workspaces.SoftDeleteWorkSpaceAsync(Confirmcode, WorkspaceId);
        }


        [HttpDelete("verify-remove-all-workspaces")]
        public async Task<IActionResult> VerifyRemoveAllWorkspaces(List<int> workspacesIDs)
        {
            // Every id must match a workspace not marked IsDeleted. The first miss returns 404 at
            // once and no email is sent.
            foreach (var workspaceID in workspacesIDs)
            {
                var workspaceToBeDeleted = await _context.Workspaces.FirstOrDefaultAsync(w => w.Id == workspaceID && w.IsDeleted == false);
                if (workspaceToBeDeleted == null)
                {
                    return StatusCode(404, new { StatusCode = 404, Message = "One of the workspace id is invalid, Please make sure to provide a valid workspace id." });
                }
            }

            // Only the first id's workspace supplies the email address, title and organization, so
            // one OTP email covers the whole list. It is sent to the workspace's own Email rather
            // than the user's.
            e_signature_dotnet.Models.Workspace workspace = await _context.Workspaces.FirstOrDefaultAsync(w => w.Id == workspacesIDs.First() && w.IsDeleted == false);

            var claimsPrincipal = this.HttpContext.User;
            var IdClaim = claimsPrincipal.FindFirst("Uid");
            int UserId = int.Parse(IdClaim.Value);

            e_signature_dotnet.Models.Organization org = await _context.Organizations.Where(query => query.Id == workspace.OrganizationId).FirstOrDefaultAsync();

            ResponseType response = await _workspaces.SendOTPWorkspaceEmail(workspace.Email, UserId, workspace.Title, org.Name);

            return StatusCode(response.StatusCode, response);
        }


        [HttpDelete("remove-all-workspaces")]
        public async Task<IActionResult> RemoveAllWorkspaces(List<int> workspacesIDs, string ConfirmCode)
        {

            // The bulk removal takes the confirmation code from the earlier verify step, and its
            // status code comes from the service response.
            ResponseType response = await _workspaces.RemoveAllWorkspaces(workspacesIDs, ConfirmCode);

            return StatusCode(response.StatusCode, response);


        }

        [HttpDelete("softremove-all-workspaces")]
        public async Task<IActionResult> SoftRemoveAllWorkspaces(List<int> workspacesIDs, string ConfirmCode)
        {

            // This mirrors RemoveAllWorkspaces but calls the service's soft-removal path.
            ResponseType response = await _workspaces.SoftRemoveAllWorkspaces(workspacesIDs, ConfirmCode);

            return StatusCode(response.StatusCode, response);


        }


        /// <summary>
        /// This method used to update the workspaces.
        /// </summary>
        /// <param name="workspace"></param>
        /// <returns></returns>
        [HttpPut("workspaces")]
        public async Task<ActionResult<e_signature_dotnet.Models.Workspace>> Update(DTO.WorkSpaces.UpdateWorkspaces workspace)
        {
            var claimsPrincipal = this.HttpContext.User;
            var IdClaim = claimsPrincipal.FindFirst("Uid");
            int userId = int.Parse(IdClaim.Value); 

            // The stored workspace is loaded so the requested email can be compared with the
            // current one.
            var workspaceDetails = await _context.Workspaces
                .Where(query => query.Id == workspace.Id)
                .FirstOrDefaultAsync();
            
            if (workspaceDetails == null)
            {
                return BadRequest(new { Message = "You cannot update the workspace, Please proved a valid workspace id." });
            }

            // An OTP is demanded only when the email changes. For example, with stored "a", a
            // request of "b" and no OTP gives 400, while "a" or "" with no OTP passes.
            if (workspace.Email != "" &&  workspace.Otp == "" &&  workspace.Email != workspaceDetails.Email) {
                return BadRequest(new { Message = "Verify email before updating workspace." });
            }
            
            // Any non-empty OTP is verified, even when the email is unchanged.
            if (workspace.Otp != "")
            {
                bool isOtpVerified = _workspaces.OtpVerification(userId, workspace.Otp);
                if (!isOtpVerified)
                {
                    return BadRequest(new { Message = "Invalid code. Failed to verify OTP." });
                }
            }

            return await _workspaces.UpdateWorkSpaceAsync(workspace);
        }

        
        /// <summary>
        /// This method used to verify the workspace email.
        /// </summary>
        /// <param name="Email"></param>
        /// <param name="Userid"></param>
        /// <returns></returns>
        [HttpPost("email-verification")]
        public async Task<IActionResult> EmailVerification(Int32 Userid, String Email)
        {
            // Both simple parameters bind from the query string, since neither is marked FromBody.
            return await _workspaces.VerifyEmail(Userid, Email);
        }


        /// <summary>
        /// This method used to update the workspace Status.
        /// </summary>
        /// <param name="workSpaceId"></param>
        /// <returns></returns>
        [HttpPut("activate-workspace/{workSpaceId}")]
        public async Task<IActionResult> WorkspaceActiveorInactive([FromRoute] int workSpaceId)
        {

            // The service's ResponseType supplies both the HTTP status and the body.
            ResponseType response = await _workspaces.WorkSpaceActiveorInactive(workSpaceId);
            return StatusCode(response.StatusCode, response);
        }
        [HttpPut("workspace-otp-verification")]
        public async Task<IActionResult> workspaceOtpverification([FromBody] OtpVerification otp)
        {
            var claimsPrincipal = this.HttpContext.User;
            var IdClaim = claimsPrincipal.FindFirst("Uid");
            int Id = int.Parse(IdClaim.Value);

            // The user id comes from the Uid claim and the code from the body. The service call is
            // synchronous, and its IActionResult is returned directly.
            return _workspaces.WorkSpaceOtpVerification(Id, otp.Otp);
        }

        /// <summary>
        /// This method retrieves list of workspaces names & ids
        /// </summary>
        /// <returns></returns>
        [HttpGet("get-active-organization-workspaces-list")]
        public async Task<object> GetActiveOrganizationWorksapcesList()
        {

            ResponseType response;
            // The service takes no filter and reads the workspaces itself. Its StatusCode is
            // reused as the HTTP status.
            response = await _workspaces.GetActiveOrganizationWorksapcesList();
            return StatusCode(response.StatusCode, response);
        }

    }
}
