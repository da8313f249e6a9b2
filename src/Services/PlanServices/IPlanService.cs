/*
 * Declares plan operations: a bulk update over Plan entities, a list mapped to GetPlanDto, and a
 * lookup that returns the Plan entity itself.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.PlanDto;
using e_signature_dotnet.src.Utils;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Services.PlanServices
{
    public interface IPlanService
    {
        Task<IActionResult> UpdateBulkPlans(IEnumerable<Plan> updatePlanList);
        Task<ActionResult<IEnumerable<GetPlanDto>>> GetPlanListAsync();
        Task<Plan> GetPlanByIdAsync(int PlanId);
    }
}
