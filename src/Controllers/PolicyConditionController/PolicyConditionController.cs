/*
 * Exposes create, update, delete, list and get-by-id for policy conditions under
 * api/policy-conditions, and every action requires an authenticated caller. Each action forwards
 * to the injected IPolicyConditionService. Create, update, list and get-by-id return the service's
 * result unchanged, so their status codes and bodies come from the service. Only delete shapes its
 * own responses.
 */
using e_signature_dotnet.src.DTO.PolicyConditionDto;
using e_signature_dotnet.src.Services.PolicyConditionServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Controllers.PolicyConditionController;

[Route("api")]
[Authorize]
[ApiController]
public class PolicyConditionController : Controller
{
    private readonly IPolicyConditionService _policyConditionService;

    public PolicyConditionController(IPolicyConditionService policyConditionService)
    {
        _policyConditionService = policyConditionService;
    }

    [HttpPost("policy-conditions")]
    public async Task<IActionResult> CreatePolicyCondition([FromBody] CreatePolicyConditionDto dto)
    {
        var result = await _policyConditionService.CreatePolicyCondition(dto);
        return result;
    }

    [HttpPut("policy-conditions")]
    public async Task<IActionResult> UpdatePolicyCondition([FromBody] UpdatePolicyConditionDto dto)
    {
        var result = await _policyConditionService.UpdatePolicyCondition(dto);
        return result;
    }

    [HttpDelete("policy-conditions")]
    public async Task<IActionResult> DeletePolicyCondition([FromBody] List<int> ids)
    {
        try
        {
            // A null body or an empty JSON array such as [] is answered with 400 before the
            // service is called.
            if (ids == null || ids.Count == 0)
            {
                return BadRequest("No policy condition IDs provided for deletion.");
            }

            // Because the result is dynamic, StatusCode and Message are resolved at runtime; if
            // the returned object lacks either member, the binder throws and the catch below turns
            // that into a 500.
            dynamic result = await _policyConditionService.DeletePolicyCondition(ids);
                
            // Only 500 is passed through as an error status; any other code the service reports,
            // for example 404, is answered as 200 OK carrying the service's message.
            if (result.StatusCode == 500)
            {
                return StatusCode(result.StatusCode, new MessageResponse<object>(result.Message));
            }

            return Ok(new MessageResponse<object>(result.Message));
        }
        catch (Exception ex)
        {
            // Any exception from the service or from the dynamic member lookups ends here and is
            // returned as 500, with the exception text as the message.
            var result = new e_signature_dotnet.Utils.ResponseType
            {
                StatusCode = 500,
                Message = ex.Message
            };
            return StatusCode(result.StatusCode, new MessageResponse<string>(result.Message));
        }
    }


    [HttpGet("policy-conditions")]
    public async Task<ActionResult<IEnumerable<PolicyConditionResponseDto>>> GetAllPolicyConditions()
    {
        var result = await _policyConditionService.GetAllPolicyConditions();
        return result;
    }

    [HttpGet("policy-conditions/{id}")]
    public async Task<ActionResult<PolicyConditionResponseDto>> GetPolicyConditionById(int id)
    {
        var result = await _policyConditionService.GetPolicyConditionById(id);
        return result;
    }
}
