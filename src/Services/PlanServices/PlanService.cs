/*
 * Reads and updates plans through the database context, inheriting controller helpers to return
 * HTTP results. Bulk updates mark the given plans modified and save them in one call, while the
 * reads return every plan as a DTO or one plan entity.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.PlanDto;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.PlanServices;

public class PlanService : ControllerBase, IPlanService
{
    private readonly DatabaseContext _dbContext;
    private readonly IConfiguration _configuration;
    
    public PlanService(DatabaseContext dbContext, IConfiguration configuration)
    {
        _dbContext = dbContext;
        _configuration = configuration;
    }
    
    public async Task<IActionResult> UpdateBulkPlans(IEnumerable<Plan> updatePlanList)
    {
        try
        {
            // UpdateRange marks each supplied entity as modified, so all its columns are written
            // on save, not just changed ones.
            _dbContext.Plans.UpdateRange(updatePlanList);
            await _dbContext.SaveChangesAsync();
            return Ok(new Response<String>("Plans updated successfully"));
        }
        catch (Exception e)
        {
            // Any failure while marking or saving becomes a 400 carrying only the exception
            // message.
            return BadRequest(e.Message);
        }
    }

    public async Task<ActionResult<IEnumerable<GetPlanDto>>> GetPlanListAsync()
    {
        var PlanDb = await _dbContext.Plans
            .ToListAsync();
        var planList = new List<GetPlanDto>();
        PlanDb.ToList().ForEach(x =>
        {
            // Type is turned into its string form for the DTO.
            planList.Add(new GetPlanDto{
                Id = x.Id,
                Name = x.Name,
                Price = x.Price,
                Type = x.Type.ToString()
            });
        });
        return planList; 
    }
    
    
    public async Task<Plan?> GetPlanByIdAsync(int PlanId)
    {   
        // Yields null when no plan has this id.
        var PlanDb = await _dbContext.Plans.Where(x => x.Id == PlanId).FirstOrDefaultAsync();
        return PlanDb;
    }
}
