/*
 * Manages staff accounts that belong to one account owner: listing, fetching, inviting, updating
 * and deleting them, each scoped by the owner id that ExtractParentService resolves from the
 * caller. Staff rows live in the Users table, and their ParentId points at the owner. Every read
 * and write filters on that ParentId, so callers only reach staff under their own owner. Creating
 * a staff member saves the user, may copy the owner's two-factor setting to it, then mails an
 * invitation link that carries a JWT. Bulk delete runs inside a database transaction and removes
 * the users' signatures before the users.
 */
#region

using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using AutoMapper;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.StaffManagementDto;
using e_signature_dotnet.src.EmailTemplates;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Services.Auth;
using e_signature_dotnet.src.Services.Common;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using Hangfire.Annotations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;

#endregion

namespace e_signature_dotnet.src.Services.StaffManagementServices;

public class StaffManagementService : ControllerBase, IStaffManagementService
{
    private readonly DatabaseContext _dbContext;
    private readonly IConfiguration _configuration;
    private readonly IForgetPassword _forgetPassword;
    private readonly IJwtToken _jwtToken;
    private readonly IWebHostEnvironment _environment;
    /// <summary>
    /// Maps the caller's user id to the owner id that staff are filed under. Each scoped query
    /// below relies on it.
    /// </summary>
    private readonly ExtractParentService _extractParentService;

    public StaffManagementService(DatabaseContext dbContext, IConfiguration configuration,
        IForgetPassword forgetPassword, IJwtToken jwtToken, IWebHostEnvironment environment,
        ExtractParentService extractParentService)
    {
        _dbContext = dbContext;
        _configuration = configuration;
        _forgetPassword = forgetPassword;
        _jwtToken = jwtToken;
        _environment = environment;
        _extractParentService = extractParentService;
    }

   public async Task<ActionResult<IEnumerable<GetStaffManagementDto>>> GetStaffManagementListAsync(int userId, int pageNo, int pageSize)
    {
        // pageNo is zero-based. For example, pageNo 1 with pageSize 10 skips the first 10 rows.
        var skipCount = pageNo * pageSize;
        // Staff are filed under the account owner (see CreateStaffManagementAsync).
        var parentId = await _extractParentService.GetParentIdAsync(userId);

       // Fetch Users
       var users = await _dbContext.Users
           .Where(x => x.ParentId == parentId)
           .ToListAsync();

       // All of the owner's users are loaded and mapped first, and paging happens in memory
       // afterwards. UserRole and Roles are queried once for each user.
       var staffList = new List<GetStaffManagementDto>();

       users.ForEach(user =>
       {
           var dto = new GetStaffManagementDto()
           {
               Id = user.Id,
               FirstName = user.FirstName,
               LastName = user.LastName,
               Email = user.Email,

               UserRole = user.UserRoleId != null
                   ? _dbContext.UserRole.Where(x => x.Id == user.UserRoleId).FirstOrDefault().Name
                   : "",

               InvitationStatus = user.InvitationStatus.ToString()
           };

            if (user.RoleId != null)
            {
                var role = _dbContext.Roles.Where(x => x.Id == user.RoleId).FirstOrDefault();
                if (role != null)
                {
                    dto.RoleName = role.Name;
                }
            }

           staffList.Add(dto);
       });

       // Newest ids come first. If pageNo is 1, pageSize is 10 and there are 25 staff, this
       // returns the 11th to 20th items.
       var paginatedResult = staffList
           .OrderByDescending(x => x.Id)
           .Skip(pageNo * pageSize)
           .Take(pageSize)
           .ToList();

       // Counted by a separate query using the same ParentId filter as the list.
       var totalCount = _dbContext.Users.Where(x => x.ParentId == parentId).Count();

       // With 25 staff, pageNo 1 and pageSize 10: 25 > 10 + 10, so there is a next page. With
       // pageNo 2: 25 > 30 is false.
       var hasNextPage = totalCount > skipCount + pageSize;

       var hasPreviousPage = pageNo > 0;

       // 25 / 10.0 = 2.5, which rounds up to 3 pages.
       var totalPages = (int)Math.Ceiling(totalCount / (double)pageSize);

       var result = new
       {
           HasPreviousPage = hasPreviousPage,
           HasNextPage = hasNextPage,
           TotalCount = totalCount,
           TotalPages = totalPages,
           PageNo = pageNo,
           PageSize = pageSize,
           Items = paginatedResult
       };

        return Ok(result);
    }

    public async Task<ActionResult<GetStaffManagementDto>> GetStaffManagementByIdAsync(int Id)
    {
        var parentId = await _extractParentService.GetParentIdAsync(_jwtToken.ExtractUserId());
        // Matches on both the id and the caller's owner, so staff belonging to another owner look
        // exactly like a missing id.
        var staffObj = await _dbContext.Users.Where(x => x.Id == Id && x.ParentId == parentId).FirstOrDefaultAsync();

        if (staffObj != null)
        {
            var dto =  new GetStaffManagementDto()
            {
                Id = staffObj.Id,
                FirstName = staffObj.FirstName,
                LastName = staffObj.LastName,
                Email = staffObj.Email,


                UserRole = staffObj.UserRoleId != null
                    ? _dbContext.UserRole.Where(x => x.Id == staffObj.UserRoleId).FirstOrDefault()?.Name
                    : "",
                InvitationStatus = staffObj.InvitationStatus.ToString(),
                RoleId = staffObj.RoleId
            };

            if (staffObj.RoleId != null)
            {
                var role = _dbContext.Roles.Where(x => x.Id == staffObj.RoleId).FirstOrDefault();
                if (role != null)
                {
                    dto.RoleName = role.Name;
                }
            }


            return dto;
        }

        // A missing id still gets a 200 response, carrying a message instead of the DTO.
        return Ok(new { message = "Staff not found." });
    }

    public async Task<IActionResult> CreateStaffManagementAsync(CreateStaffManagmentDto request)
    {
        try
        {
            // The email check covers every user in the table, not just this owner's staff.
            bool userEmailExist = await IsUserExist(request.Email);

            if (userEmailExist)
            {
                return Conflict(new  { message = "Email already exist", data = request });
            }

            var Role = request.RoleId;

            // A RoleId of 0 counts as no role chosen and is rejected.
            if (Role == 0)
            {
                return BadRequest(new { message = "Role is required", data = request });
            }

            var userId = _jwtToken.ExtractUserId();

            var getCurrentUser = await _dbContext.Users.FindAsync(userId);
            // If the caller is itself staff, the new user goes under the caller's owner. Otherwise
            // the caller becomes the owner. This keeps staff one level deep.
            int ParentId = getCurrentUser.ParentId ?? getCurrentUser.Id;

            var user = new User
            {
                FirstName = request.FirstName,
                LastName = request.LastName,
                Email = request.Email,
                RoleId = request.RoleId,
                Status = UserStatus.Active,
                UserRoleId = _dbContext.UserRole.Where(x => x.Name == "Admin Staff").FirstOrDefault().Id,
                InvitationStatus = InvitationStatusEnum.Pending,
                ParentId = ParentId,
                CreatedAt = DateTime.UtcNow,
            };


            _dbContext.Users.Add(user);
            // Saving here assigns user.Id. The token and the id check below depend on that id.
            await _dbContext.SaveChangesAsync();

            // Check if the parent user has 2FA enabled and apply it to the new staff member
            if (ParentId != userId) 
            {
                var parentUser = await _dbContext.Users.FindAsync(ParentId);
                if (parentUser != null && parentUser.Is2FaEnabled)
                {
                    user.Is2FaEnabled = true;
                    _dbContext.Users.Update(user);
                    await _dbContext.SaveChangesAsync();
                }
            }
            else if (getCurrentUser != null && getCurrentUser.Is2FaEnabled)
            {
                user.Is2FaEnabled = true;
                _dbContext.Users.Update(user);
                await _dbContext.SaveChangesAsync();
            }

            if (user.Id != 0) //send email
            {
                // The JWT goes into the invitation link built by GetEmailTemplate.
                var token = _jwtToken.GenerateToken(user);
                var body = GetEmailTemplate(token, user.FirstName, user.Email);
                var subject = "You are Requested to Join EzSignDocu";
                _forgetPassword.SendEmailAsync(user.Email, subject, body);
            }

            return Ok(new { message = "Staff member added successfully.", data = user });
        }
        catch (Exception e)
        {
            // Any exception, including a failed save, becomes a 400 response with the exception
            // message.
            return BadRequest(e.Message);
        }
    }


    public async Task<bool> IsUserExist(string email)
    {
        // This is an exact comparison against stored emails. Any casing behavior comes from the
        // database collation.
        var result = await _dbContext.Users.AnyAsync(x => x.Email == email);
        return result;
    }


    public async Task<IActionResult> UpdateStaffManagementAsync([FromBody] User user)
    {
        var parentId = await _extractParentService.GetParentIdAsync(_jwtToken.ExtractUserId());
        // Checks that the id in the body belongs to the caller's owner before anything is written.
        var ownsStaff = await _dbContext.Users.AnyAsync(x => x.Id == user.Id && x.ParentId == parentId);
        if (!ownsStaff)
        {
            return NotFound(new { message = "No such Staff  found" });
        }

        // Overwrites the body's ParentId, so an update cannot move the user to another owner.
        user.ParentId = parentId;
        // EF Core's Update marks every property as modified. Fields left out of the body are
        // written as their default values.
        _dbContext.Users.Update(user);
        await _dbContext.SaveChangesAsync();

        return Ok(new { message = "Staff updated Successfully.", data = user });
    }

   public async Task<IActionResult> DeleteStaffManagementAsync([FromBody] int id)
    {
        var parentId = await _extractParentService.GetParentIdAsync(_jwtToken.ExtractUserId());
        // Deletes only a user under the caller's owner. A foreign or unknown id gets a 404.
        var user = await _dbContext.Users
            .Where(u => u.Id == id && u.ParentId == parentId)
            .FirstOrDefaultAsync();
        if (user == null)
        {
            return NotFound(new { message = "No such Staff  found" });
        }

        _dbContext.Users.Remove(user);
        await _dbContext.SaveChangesAsync();

        return Ok(new { message = "Staff deleted successfully" });
    }

    private string CreateToken()
    {
        // Signs with HMAC-SHA256, using the key from configuration under JwtToken:Token. The token
        // has no claims and expires two days after it is issued.
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_configuration.GetSection("JwtToken:Token").Value));
        var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

        var token = new JwtSecurityToken(
            claims: null,
            expires: DateTime.UtcNow.AddDays(2),
            signingCredentials: creds
        );

        var jwt = new JwtSecurityTokenHandler().WriteToken(token);
        return jwt;
    }
    
    public async Task<ResponseType> Delete(List<int> ids)
    {
        // Both the signature removal and the user removal save inside this transaction, so they
        // commit or roll back together.
        var transaction = await _dbContext.Database.BeginTransactionAsync();
        try
        {
            var parentId = await _extractParentService.GetParentIdAsync(_jwtToken.ExtractUserId());

            var usersToRemove = new List<User>();

            // Prepare the list of valid users to delete
            foreach (var id in ids)
            {
                // Ids that are unknown or belong to another owner are skipped silently. Only an
                // empty result leads to the 404 below.
                var user = await _dbContext.Users
                    .Include(u => u.Role)
                    .Where(u => u.Id == id && u.ParentId == parentId)
                    .FirstOrDefaultAsync();

                if (user != null)
                {
                    usersToRemove.Add(user);
                }
            }

            if (usersToRemove.Count == 0)
            {
                return new ResponseType()
                {
                    StatusCode = 404,
                    Message = "No such member found with the provided id."
                };
            }

            // Get user IDs
            var userIds = usersToRemove.Select(x => x.Id).ToList();

            // Fetch signatures for those users
            var relatedSignatures = await _dbContext.Signatures
                .Where(sig => userIds.Contains(sig.UserId ?? 0))
                .ToListAsync();

            // Remove signatures if they exist
            if (relatedSignatures.Any())
            {
                // Signatures are removed and saved before their users, so no signature row still
                // points at a removed user.
                _dbContext.RemoveRange(relatedSignatures);
                await _dbContext.SaveChangesAsync();
            }

            // Remove the users
            _dbContext.Users.RemoveRange(usersToRemove);
            // SaveChangesAsync returns the number of rows affected, which is the count of removed
            // users here.
            var removedUsers = await _dbContext.SaveChangesAsync();

            if (removedUsers <= 0)
            {
                return new ResponseType()
                {
                    StatusCode = 409,
                    Message = "Failed to remove the selected member, please try again."
                };
            }

            // Commits only after both saves succeed. Every return before this point leaves the
            // changes uncommitted.
            await transaction.CommitAsync();
            return new ResponseType()
            {
                StatusCode = 200,
                Message = "Staff deleted successfully."
            };
        }
        catch (Exception e)
        {
            // Any exception undoes both removals, and the message is returned with status 500.
            await transaction.RollbackAsync();
            return new ResponseType()
            {
                StatusCode = 500,
                Message = e.Message
            };
        }
    }

    private string GetEmailTemplate(string token, string name, string email)
    {
        var adminUrl = _configuration["FrontEndURL:ADMINURL"];

        // For a name of "Ann Lee", the link ends with "&name=Ann%20Lee". A null name or email
        // becomes an empty value rather than throwing.
        string[] urls =
        [
            adminUrl + "/auth/accept-invitation?token=",
            token,
            "&name=",
            Uri.EscapeDataString(name ?? ""),
            "&email=",
            Uri.EscapeDataString(email ?? "")
        ];

        var url = string.Concat(urls);

        // The finished accept-invitation URL is placed into the HTML invitation email body.
        var body = CreateStaffManagementTemplate.GetTemplate(url);

        return body;
    }
}
