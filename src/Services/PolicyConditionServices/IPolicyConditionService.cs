/*
 * Declares create, update, delete and read operations for policy conditions. Create and update
 * take dedicated DTOs, and reads return PolicyConditionResponseDto rather than the stored model.
 */
using e_signature_dotnet.src.DTO.PolicyConditionDto;
using Microsoft.AspNetCore.Mvc;
using System.Dynamic;

namespace e_signature_dotnet.src.Services.PolicyConditionServices
{
    public interface IPolicyConditionService
    {

        public Task<IActionResult> CreatePolicyCondition(CreatePolicyConditionDto dto);
        public Task<IActionResult> UpdatePolicyCondition(UpdatePolicyConditionDto dto);
        /// <summary>
        /// Deletes a batch of ids and returns a dynamic ExpandoObject, unlike the other members,
        /// which return MVC action results.
        /// </summary>
        public Task<ExpandoObject> DeletePolicyCondition(List<int> ids);
        Task<ActionResult<IEnumerable<PolicyConditionResponseDto>>> GetAllPolicyConditions();
        Task<ActionResult<PolicyConditionResponseDto>> GetPolicyConditionById(int id);
    }
}
