/*
 * Declares the asynchronous operations on organizations and their users. Results come in two
 * shapes: a ResponseType wrapper for listing, creating, updating and member queries, and MVC
 * action results for the rest, so callers must handle both.
 */
using AutoMapper;
using e_signature_dotnet.src.DTO.Organizations;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Services.Organizations
{
    public interface IOrganizations
    {
        Task<ResponseType> GetOrganizationsAsync();
        Task<ActionResult<e_signature_dotnet.Models.Organization>> GetOrganizationByIdAsync(int id);
        Task<ResponseType> CreateOrganizationAsync(AddOrganizationDto organizationDto);
        Task<ResponseType> UpdateOrganizationAsync(UpdateOrganizatioDto org, int OrgId);
        /// <summary>
        /// Takes a code string as well as the id, while the permanent delete below needs only the
        /// id.
        /// </summary>
        Task<ActionResult> DeleteOrganizationAsync(string code, int id);
        Task<ActionResult> PermanentDeleteOrganizationAsync(int id);
        Task<ActionResult> AssignOrganizationToUser(int userId, int OrganizationId);
        Task<IActionResult> SendOTPEmail(int OrganizationId, int Userid);
        Task<ActionResult<GetActiveDto>> OrganizationActiveorInactive(int userId, int organizationId);
        Task<ResponseType> OrganizationUsers(int orgId);
    }
}
