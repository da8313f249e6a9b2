/*
 * Declares workspace operations: listing, creating, updating, activating or deactivating, inviting
 * and adding members, OTP confirmation, and hard or soft deletion. Deletions take a confirmation
 * code, and organization-level reads take an organization id or DTO. The return types are mixed:
 * MVC action results, ResponseType, bool and dynamic.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.RoleDto;
using e_signature_dotnet.src.DTO.WorkSpaces;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;
using System.Dynamic;

namespace e_signature_dotnet.src.Services.Workspaces
{
    public interface IWorkSpaces
    {
        Task<ActionResult<IEnumerable<Workspace>>> GetWorkSpaceAsync();
        Task<ResponseType> WorkSpaceActiveorInactive(int workSpaceId);

        Task<ActionResult<Workspace?>> GetWorkSpaceByIdAsync(int id);
        Task<IActionResult> CreateWorkSpaceAsync(AddWorkSpaceDto workSpaceDto, int userid);
        /// <summary>
        /// Takes a reset-password URL besides the role assignment, while AddToWorkspace takes only
        /// the assignment.
        /// </summary>
        Task<IActionResult> SendAddingInvitation(AssignRole AddToWorkspace , string resetPasswordUrl);
        Task<IActionResult> AddToWorkspace(AssignRole AddToWorkspace);
        /// <summary>
        /// Both OTP checks are synchronous; this one returns an action result and OtpVerification
        /// returns a bool.
        /// </summary>
        IActionResult WorkSpaceOtpVerification(int userid, string otp);
        bool OtpVerification(int userid, string otp);
        /// <summary>
        /// Returns dynamic and takes the organization id as a string together with an
        /// OrganizationGetDto.
        /// </summary>
        Task<dynamic> GetWorkSpaceByOrganizationIdAsync(string id, e_signature_dotnet.DTO.OrganizationsDto.OrganizationGetDto dto);
        Task<ActionResult<Workspace?>> UpdateWorkSpaceAsync(UpdateWorkspaces work);
        Task<IActionResult> DeleteWorkSpaceAsync(string code,int id);

        /// <summary>
        /// Both deletion variants take a code plus an id; the batch forms below take a list of ids
        /// and ConfirmCode.
        /// </summary>
        Task<IActionResult> SoftDeleteWorkSpaceAsync(string code, int id);
        Task<ResponseType> SoftRemoveAllWorkspaces(List<int> workspacesIDs, string ConfirmCode);
        Task<ResponseType> SendOTPEmail(int Userid, string entityName, string orgName);
        /// <summary>
        /// Unlike SendOTPEmail, also takes a workspace email address.
        /// </summary>
        Task<ResponseType> SendOTPWorkspaceEmail(string workspaceemail, int Userid, string entityName, string orgName);
        Task<ResponseType> RemoveAllWorkspaces(List<int> workspacesIDs, string ConfirmCode);
        Task<IActionResult> VerifyEmail(int Userid, string Email);

        Task<ResponseType> GetAllOrganizationWorkspaces(GetByOrgId dto);
        Task<ResponseType> GetActiveOrganizationWorksapcesList();
    }
}
