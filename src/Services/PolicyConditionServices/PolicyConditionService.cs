/*
 * Records which policy version a user accepted, and creates, updates, deletes and reads those
 * records through the EF Core DatabaseContext. Create and update both stage the record change,
 * look up the referenced user and set its acceptance flag, then write everything in one
 * SaveChangesAsync call. Most results are MVC action results built with ControllerBase helpers,
 * but delete returns a dynamic object carrying its own status code and message. Every method
 * catches any exception and reports it as status 500 with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.PolicyConditionDto;
using e_signature_dotnet.src.Services.PolicyConditionServices;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
namespace e_signature_dotnet.src.Services.PolicyConditionServices;
/// <summary>
/// Deriving from ControllerBase supplies the Ok, NotFound and StatusCode helpers that build the
/// results below.
/// </summary>
public class PolicyConditionService : ControllerBase, IPolicyConditionService
{
    /// <summary>
    /// All methods share this context, so entities found in one call stay tracked for later calls
    /// on the same instance.
    /// </summary>
    private readonly DatabaseContext _dbContext;

    public PolicyConditionService(DatabaseContext dbContext)
    {
        this._dbContext = dbContext;
    }

    public async Task<IActionResult> CreatePolicyCondition(CreatePolicyConditionDto dto)
    {
        try
        {
            // The timestamp comes from the server clock in UTC, not from the caller.
            var policyCondition = new PolicyCondition
            {
                UserId = dto.UserId,
                PolicyVersion = dto.PolicyVersion,
                Timestamp = DateTime.UtcNow
            };

            _dbContext.PolicyConditions.Add(policyCondition);

            // If no user has this id, the flag step is skipped and the record is still saved.
            var user = await _dbContext.Users.FindAsync(dto.UserId);
            if (user != null)
            {
                user.IsAcceptedPolicyConditions = true;
            }

            // The new record and the user flag change are written by this single call, so an
            // exception here reports failure for both.
            await _dbContext.SaveChangesAsync();

            // Id is read after the save, when EF Core has filled in any generated key.
            var response = new PolicyConditionResponseDto
            {
                Id = policyCondition.Id,
                UserId = policyCondition.UserId,
                Timestamp = policyCondition.Timestamp,
                PolicyVersion = policyCondition.PolicyVersion
            };

            return Ok(new { Message = "Policy condition created successfully.", Data = response });
        }
        catch (Exception ex)
        {
            return StatusCode(500, new { Message = "An error occurred while creating policy condition.", Error = ex.Message });
        }
    }

    public async Task<IActionResult> UpdatePolicyCondition(UpdatePolicyConditionDto dto)
    {
        try
        {
            var policyCondition = await _dbContext.PolicyConditions.FindAsync(dto.Id);

            if (policyCondition == null)
            {
                return NotFound(new { Message = "Policy condition not found." });
            }

            // The record can move to another user here, and only the new user's flag is set.
            policyCondition.UserId = dto.UserId;
            policyCondition.PolicyVersion = dto.PolicyVersion;
            policyCondition.Timestamp = DateTime.UtcNow;

            // This marks every property of the entity as modified, so the save writes all columns.
            _dbContext.PolicyConditions.Update(policyCondition);

            var user = await _dbContext.Users.FindAsync(dto.UserId);
            if (user != null)
            {
                user.IsAcceptedPolicyConditions = true;
            }

            await _dbContext.SaveChangesAsync();

            var response = new PolicyConditionResponseDto
            {
                Id = policyCondition.Id,
                UserId = policyCondition.UserId,
                Timestamp = policyCondition.Timestamp,
                PolicyVersion = policyCondition.PolicyVersion
            };

            return Ok(new { Message = "Policy condition updated successfully.", Data = response });
        }
        catch (Exception ex)
        {
            return StatusCode(500, new { Message = "An error occurred while updating policy condition.", Error = ex.Message });
        }
    }

    public async Task<ExpandoObject> DeletePolicyCondition(List<int> ids)
    {
        dynamic response = new ExpandoObject();

        try
        {
            // Ids that match no record are skipped without error.
            foreach (var id in ids)
            {
                var policyCondition = await _dbContext.PolicyConditions.FindAsync(id);
                if (policyCondition != null)
                {
                    _dbContext.PolicyConditions.Remove(policyCondition);
                }
            }

            // All removals queued in the loop are written by this one call.
            await _dbContext.SaveChangesAsync();

            response.StatusCode = 200;
            // The message counts requested ids, not removed rows. For example, an empty list
            // reports the singular text, and [1, 2] reports the plural text even if only 1
            // existed.
            response.Message = ids.Count > 1 
                ? "Policy conditions deleted successfully." 
                : "Policy condition deleted successfully.";
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = "An error occurred while deleting policy condition(s).";
            response.Error = ex.Message;
        }

        return response;
    }

    public async Task<ActionResult<IEnumerable<PolicyConditionResponseDto>>> GetAllPolicyConditions()
    {
        try
        {
            // Every row is loaded into memory before mapping, with no filter or paging.
            var policyConditions = await _dbContext.PolicyConditions.ToListAsync();

            var response = policyConditions.Select(pc => new PolicyConditionResponseDto
            {
                Id = pc.Id,
                UserId = pc.UserId,
                Timestamp = pc.Timestamp,
                PolicyVersion = pc.PolicyVersion
            }).ToList();

            // The list converts implicitly to an ActionResult, which produces a success result
            // with the list as its value.
            return response;
        }
        catch (Exception ex)
        {
            return StatusCode(500, new { Message = "An error occurred while retrieving policy conditions.", Error = ex.Message });
        }
    }

    public async Task<ActionResult<PolicyConditionResponseDto>> GetPolicyConditionById(int id)
    {
        try
        {
            var policyCondition = await _dbContext.PolicyConditions.FindAsync(id);

            if (policyCondition == null)
            {
                // NotFound is an ActionResult, so it converts to the declared return type just as
                // the DTO does below.
                return NotFound(new { Message = "Policy condition not found." });
            }

            var response = new PolicyConditionResponseDto
            {
                Id = policyCondition.Id,
                UserId = policyCondition.UserId,
                Timestamp = policyCondition.Timestamp,
                PolicyVersion = policyCondition.PolicyVersion
            };

            return response;
        }
        catch (Exception ex)
        {
            return StatusCode(500, new { Message = "An error occurred while retrieving policy condition.", Error = ex.Message });
        }
    }
}
