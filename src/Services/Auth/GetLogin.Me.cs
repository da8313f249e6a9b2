/*
 * Builds the current-user profile for a user id and returns it in a ResponseType with status 200,
 * 409 or 500. It loads the user with role, permissions and user role, then branches on the
 * user-role name. "Admin" and "Admin Staff" users get a plain profile. Other users are checked
 * against their owning account, then enriched with the latest payment plan, selected workspace,
 * active organization branding and a 14-day trial calculation. Stored image paths are swapped for
 * signed URLs from _googleStorage before returning, and any exception becomes a 500 carrying the
 * exception message.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.RoleDto;
using e_signature_dotnet.src.Services;

namespace e_signature_dotnet.src.Services.Auth
{
    public partial class GetLogin : ControllerBase, IGetLogin
    {
        /// <summary>
        /// Every outcome, including a thrown exception, comes back as a ResponseType rather than as
        /// an HTTP action result.
        /// </summary>
        public async Task<ResponseType> Me(int id)
        {
            try
            {
                // Role with Permissions and UserRole are loaded eagerly so the branch test below
                // can read UserRole.Name. If no user has this id, user is null.
                var user = await _context.Users
                  .Include(u => u.Role)
                      .ThenInclude(r => r.Permissions)
                      .Include(u => u.UserRole)
                      .FirstOrDefaultAsync(u => u.Id == id);

                // The null-conditional operators send a null user, or any role name other than
                // these two, to the else branch.
                if (user?.UserRole?.Name == "Admin Staff" || user?.UserRole?.Name == "Admin")
                {
                    // A second query projects the profile. Only "Admin" gets a null userRole.
                    // "Admin Staff" gets its Role with each permission flattened, including the
                    // permission's service name.
                    var userData = await _context.Users
                       .Where(u => u.Id == id)
                       .Select(user => new ViewUserInfoDto
                       {
                           UserId = user.Id,
                           Email = user.Email,
                           FirstName = user.FirstName,
                           LastName = user.LastName,
                           Phone = user.PhoneNumber,
                           IsEmailAuth = user.IsEmailAuth,
                           IsPhoneAuth = user.IsPhoneAuth,
                           CreatedAt = user.CreatedAt,
                           KeyRole = user.UserRole.Name,
                           CountryCode = user.CountryCode,
                           ImageProfile = user.ImageProfile,
                           userRole = user.UserRole.Name == "Admin" ? null : new ViewRoleDto
                           {
                               Id = user.Role.Id,
                               RoleName = user.Role.Name,
                               viewPermissionDtos = user.Role.Permissions
                                   .Select(perm => new ViewPermissionDto
                                   {
                                       Id = perm.Id,
                                       IsView = perm.IsView,
                                       IsCreate = perm.IsCreate,
                                       IsUpdate = perm.IsUpdate,
                                       IsDelete = perm.IsDelete,
                                       AppServiceId = perm.PermissionNameId,
                                       ServiceName = perm.PermissionName.Name
                                   })
                                   .ToList()
                           }
                       })
                       .FirstOrDefaultAsync();


                    // A null stored path stays null; otherwise the stored path is replaced by a
                    // signed URL.
                    userData.ImageProfile = user.ImageProfile != null ? await _googleStorage.GenerateSignedUrl(user.ImageProfile) : null;

                    return new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Data fetched successfully.",
                        Data = userData
                    };
                }
                else
                {
                    // Billing and status follow the owning account. For example, user 7 with
                    // ParentId 3 is checked against account 3, while user 3 with no parent is
                    // checked against itself.
                    var parentId = user?.ParentId == null ? user?.Id : user?.ParentId;
                    var parentUser = await _context.Users.FindAsync(parentId);

                    // The 409 is returned only when the owner record exists and is not Active. If
                    // no owner record is found, the check is skipped.
                    if (parentUser != null && parentUser.Status != UserStatus.Active)
                    {
                        return new ResponseType
                        {
                            StatusCode = 409,
                            Message = "Account inactive! Please verify your email first."
                        };
                    }

                    // The newest payment by CreatedAt on the owner account decides the plan. Plan
                    // is included because ActivePlan reads from it.
                    var latestPayment = await _context.Payments
                      .Include(p => p.Plan)
                      .Where(p => p.UserId == parentId)
                      .OrderByDescending(p => p.CreatedAt)
                      .FirstOrDefaultAsync();

                    // The workspace is looked up for this user's own id, not the owner's, and only
                    // the one flagged IsSelected is used.
                    var userWorkSpace = await _context.UserWorkspaces
                        .Where(uw => uw.IsSelected == true && uw.UserId == user.Id)
                        .FirstOrDefaultAsync();

                    var activeOrganzation = await _context.Organizations.FindAsync(user.ActiveOrganizationId);

                    // The flag stays false without a payment. With a payment, it is true while the
                    // current UTC time is at or before EndDate; for example, an EndDate of
                    // tomorrow gives true.
                    var isPackageSubscribed = false;
                    if (latestPayment != null)
                    {
                        isPackageSubscribed = latestPayment != null && DateTime.UtcNow <= latestPayment.EndDate;
                    }

                    // The locals latestPayment, userWorkSpace and activeOrganzation are captured
                    // into this projection. When an active organization exists, userRole is null
                    // and role permissions are not returned.
                    var userInfo = await _context.Users
                        .Where(u => u.Id == id)
                        .Select(user => new ViewUserInfoDto
                        {
                            ActiveOrganizationId = user.ActiveOrganizationId == null ? null : user.ActiveOrganizationId,
                            ActiveWorkspaceId = userWorkSpace != null ? userWorkSpace.WorkspaceId : null,
                            ActivePlan = latestPayment == null ? null : new ActivePlanDto
                            {
                                Id = latestPayment.Plan.Id,
                                Name = latestPayment.Plan.Name,
                                Price = latestPayment.Plan.Price,
                                Type = latestPayment.Plan.Type,
                                CreatedAt = latestPayment.Plan.CreatedAt,
                                UpdatedAd = latestPayment.Plan.UpdatedAd,
                            },
                            ThemeColour = activeOrganzation != null ? activeOrganzation.ThemeColor : "",
                            IsPackageSubscribed = isPackageSubscribed,
                            UserId = user.Id,
                            Email = user.Email,
                            FirstName = user.FirstName,
                            LastName = user.LastName,
                            Phone = user.PhoneNumber,
                            IsEmailAuth = user.IsEmailAuth,
                            IsPhoneAuth = user.IsPhoneAuth,
                            CreatedAt = user.CreatedAt,
                            KeyRole = user.UserRole.Name,
                            CountryCode = user.CountryCode,
                            ImageProfile = user.ImageProfile,
                            UpdatedAd = user.UpdatedAd,
                            SubscriptionStatus = user.SubscriptionStatus.HasValue ? GetDisplayName((SubscriptionStatus)user.SubscriptionStatus.Value) : null,
                            AccountStatus = user.Status != (UserStatus?)null ? GetDisplayName((UserStatus?)user.Status) : null,
                            ActiveOrganizationLogo = activeOrganzation != null ? activeOrganzation.Logo : "",
                            ActiveOrganizationName = activeOrganzation != null ? activeOrganzation.Name : null,
                            AccountType = GetDisplayName((UserLoginTypeEnum)user.AccountType),
                            userRole = activeOrganzation != null ? null : user.Role != null ? new ViewRoleDto
                            {
                                Id = user.Role.Id,
                                RoleName = user.Role.Name,
                                viewPermissionDtos = user.Role.Permissions
                                .Select(perm => new ViewPermissionDto
                                {
                                    Id = perm.Id,
                                    IsView = perm.IsView,
                                    IsCreate = perm.IsCreate,
                                    IsUpdate = perm.IsUpdate,
                                    IsDelete = perm.IsDelete,
                                    AppServiceId = perm.PermissionNameId,
                                    ServiceName = perm.PermissionName.Name
                                })
                                .ToList()
                            } : null
                        })
                       .FirstOrDefaultAsync();

                    // The trial window starts from the user's UpdatedAd value, not CreatedAt, and
                    // ends 14 days later.
                    var createdAt = userInfo.UpdatedAd;
                    var trialPeriod = TimeSpan.FromDays(14);
                    var trialEndDate = createdAt.Add(trialPeriod);
                    var remainingTimespan = trialEndDate - DateTime.UtcNow;
                    // Days truncates toward zero. For example, an UpdatedAd on day 0 at noon,
                    // checked on day 10 at 18:00, leaves 3 days 18 hours, which gives 3. A passed
                    // end date gives a negative value, which the next lines clamp to 0.
                    var remainingDays = remainingTimespan.Days;
                    userInfo.TrialEndDate = trialEndDate;
                    userInfo.TrialremainingDays = Math.Max(0, remainingDays);


                    // Only a FreeTrial or missing subscription status can be overridden here; paid
                    // or other statuses keep their stored display name.
                    if (userInfo.SubscriptionStatus == GetDisplayName(SubscriptionStatus.FreeTrial) ||
                        userInfo.SubscriptionStatus == null)
                    {
                        // The zero check also expires a trial with under one full day left; for
                        // example, 20 hours remaining gives 0 days and marks the user Expired.
                        if (DateTime.UtcNow > trialEndDate || userInfo.TrialremainingDays == 0)
                        {
                            userInfo.SubscriptionStatus = GetDisplayName(SubscriptionStatus.Expired);
                            userInfo.AccountStatus = GetDisplayName(UserStatus.Expired);
                        }
                    }

                    // Only an empty string maps to null here, unlike the admin branch, which tests
                    // for null before signing.
                    userInfo.ImageProfile = (userInfo.ImageProfile != "")
                            ? await _googleStorage.GenerateSignedUrl(userInfo.ImageProfile)
                            : null;

                    // A stored organization logo is signed. Otherwise an avatar-generator URL is
                    // built with the organization name, or "Default Organization" when there is
                    // none, as its name parameter.
                    var signedUrl = (activeOrganzation != null && activeOrganzation.Logo != null)
                    ? await _googleStorage.GenerateSignedUrl(activeOrganzation.Logo)
                    : "https://ui-avatars.com/api/?name=" + (activeOrganzation != null ? activeOrganzation.Name : "Default Organization");

                    // This replaces the raw Logo or empty string that the projection put into
                    // ActiveOrganizationLogo.
                    userInfo.ActiveOrganizationLogo = signedUrl;

                    
                    return new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Data fetched successfully.",
                        Data = userInfo
                    };
                }
            }
            catch (Exception e)
            {
                // Failures from the queries or from URL signing all end here, and the raw
                // exception message is returned to the caller.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = e.Message
                };
            }
        }
    }
}
