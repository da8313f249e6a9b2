/*
 * Declares staff member operations: a paged list scoped by user id, lookup, create, update, single
 * and bulk delete, and an email existence check.
 */
using AutoMapper;
using e_signature_dotnet.DTO;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.StaffManagementDto;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Services.StaffManagementServices
{
    public interface IStaffManagementService
    {
        Task<ActionResult<IEnumerable<GetStaffManagementDto>>> GetStaffManagementListAsync(int userId, int pageNo, int pageSize);
        Task<ActionResult<GetStaffManagementDto>> GetStaffManagementByIdAsync(int Id);
        Task<IActionResult> CreateStaffManagementAsync(CreateStaffManagmentDto request);
        /// <summary>
        /// Update takes the User entity directly rather than a DTO.
        /// </summary>
        Task<IActionResult> UpdateStaffManagementAsync([FromBody] User user);
        Task<IActionResult> DeleteStaffManagementAsync([FromBody] int id);
        /// <summary>
        /// Reports only whether a user with this email exists.
        /// </summary>
        Task<bool> IsUserExist(string email);
        /// <summary>
        /// Bulk delete by id list returns ResponseType, unlike the single delete above, which
        /// returns an action result.
        /// </summary>
        Task<ResponseType> Delete(List<int> ids);
    }
}
