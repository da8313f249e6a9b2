/*
 * Lists plans and bulk-updates plan prices for authenticated callers. The update path loads each
 * referenced plan through the plan service, copies the new price and a UTC update time onto it,
 * and hands all collected plans to the service in a single bulk call whose result becomes the
 * response.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using e_signature_dotnet.src.Services.PlanServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.PlanDto;

namespace e_signature_dotnet.src.Controllers.AdminControllers.PlansController
{
    [Route("api")]
    [ApiController]
    [Authorize]
    public class PlansController : ControllerBase
    {
        private readonly IPlanService _planService;
        public PlansController(


        IPlanService planService)
        {
            _planService = planService;
        }


        [HttpGet("plans")]
        public async Task<ActionResult<IEnumerable<GetPlanDto>>> GetPlansList()
        {
            var plans = await _planService.GetPlanListAsync();
            return plans;
        }

        [HttpPut("plans")]
        public async Task<IActionResult> UpdatePlan(List<UpdatePlanDto> updatePlanList)
        {
            // An empty list returns 200 with a "No Record" message rather than an error.
            if (updatePlanList.Count() > 0)
            {
                List<Plan> planList = new List<Plan>();
                foreach (UpdatePlanDto dto in updatePlanList)
                {
                    // An id of 0 is skipped, as is any id with no stored plan, so such items are
                    // dropped without being reported.
                    if (dto.Id != 0)
                    {
                        Plan? plan = await _planService.GetPlanByIdAsync(dto.Id);
                        if (plan != null)
                        {

                            plan.Price = dto.Price;
                            plan.UpdatedAd = DateTime.UtcNow;
                            planList.Add(plan);

                        }
                    }
                }
                if (planList.Count() > 0)
                {
                    var result = await _planService.UpdateBulkPlans(planList);
                    return result;
                }
                else
                {

                    // Reached when items were sent but none matched a stored plan, e.g. a list
                    // holding only ids 0 and an unknown 999.
                    return BadRequest();
                }
            }
            else
            {
                return Ok(new { message = "No Record" });
            }


        }

    }
}
