/*
 * Registers a new account inside one database transaction. It rejects a duplicate email, creates
 * the user with a hashed password and the role named "user", and queues a verification email
 * through Hangfire. It then attaches an organization. Solo accounts, and requests that give no
 * organization details, get a generated organization, a workspace and user-workspace links; all
 * other requests get an organization built from the request fields, with an optional uploaded
 * logo. Both paths set the user's active organization and add eight ordered card-index rows before
 * committing, and any exception rolls the transaction back and is rethrown.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.DTO.Auth;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Utils.ConifgOptions;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.FileUpload;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.Utils.TokenClaims;
using Hangfire;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace e_signature_dotnet.src.Services.Auth
{
    /// <summary>
    /// Deriving from ControllerBase lets the service build Conflict and Ok action results itself
    /// instead of returning raw data to a controller.
    /// </summary>
    public class RegistrationServicess : ControllerBase, IRegistrationServicess
    {
        private readonly DatabaseContext _context;
        private readonly IMailSender _mailSender;
        private readonly IJwtToken _JwtToken;
        private readonly IConfiguration _configuration;
        private readonly IWebHostEnvironment _environment;
        private readonly GCSConfigOptions _options;
        private readonly IGoogleStorage _googleStorage;
        private readonly IUploadFileService _uploadFileService;

        public RegistrationServicess(DatabaseContext context, IMailSender mailSender, IJwtToken jwtToken, IConfiguration configuration, IWebHostEnvironment environment, IOptions<GCSConfigOptions> options, IGoogleStorage googleStorage, IUploadFileService uploadFileService)
        {
            _context = context;
            _mailSender = mailSender;
            _JwtToken = jwtToken;
            _configuration = configuration;
            _environment = environment;
            // The options wrapper is unwrapped once here, so the bucket name is read from the
            // value bound at construction.
            _options = options.Value;
            _googleStorage = googleStorage;
            _uploadFileService = uploadFileService;
        }


        /// <summary>
        /// Returns 409 for a taken email and 200 with the request echoed on success. Database or
        /// upload exceptions propagate to the caller after rollback.
        /// </summary>
        public async Task<ActionResult<RegisterDto>> GetRegistered(RegisterDto request)
        {
            // Every SaveChangesAsync below runs inside this transaction, so rows written before a
            // failure are discarded. The early Conflict return disposes the transaction without
            // committing anything.
            using (var transaction = await _context.Database.BeginTransactionAsync())
            {
                try
                {
                    // The duplicate check runs before any insert, so a conflict leaves the
                    // database untouched. The Data payload in the response is an empty object.
                    if (_context.Users.Any(u => u.Email == request.Email))
                    {
                        return Conflict(new { Message = "This email has already been taken.", Data = new { } });
                    }

                    // Only an explicit true overrides the status. Any other value keeps whatever
                    // SubscriptionStatus the request already carried.
                    if (request.IsFreeTrial == true)
                    {
                        request.SubscriptionStatus = src.Configurations.Enums.SubscriptionStatus.FreeTrial;
                    }

                    // The role is matched by its lowercased name, and BCrypt generates a fresh
                    // salt on each hash. The account is active at once and starts with two-factor
                    // enabled.
                    var newUser = new User
                    {
                        FirstName = request.FirstName,
                        LastName = request.LastName,
                        PhoneNumber = request.PhoneNumber,
                        CountryCode = request.CountryCode,
                        Email = request.Email,
                        AccountType = request.AccountType,
                        JobTitle = request.JobTitle,
                        UserRoleId = _context.UserRole.Where(ur => ur.Name.ToLower() == "user").FirstOrDefault().Id,
                        Password = BCrypt.Net.BCrypt.HashPassword(request.Password),
                        IsActive = true,
                        SubscriptionStatus = request.SubscriptionStatus,
                        Is2FaEnabled = true
                    };

                    

                    _context.Users.Add(newUser);
                    // This first save assigns newUser.Id. The token, the workspace links and
                    // primaryUserId below all depend on it.
                    await _context.SaveChangesAsync();

                    // If the user has a parent with two-factor authentication enabled, enable it for the user too
                    if (newUser.ParentId != null)
                    {
                        // FindAsync looks the parent up by key. If it does not exist, the
                        // two-factor flag is left as it is.
                        var parentUser = await _context.Users.FindAsync(newUser.ParentId.Value);
                        if (parentUser != null && parentUser.Is2FaEnabled)
                        {
                            newUser.Is2FaEnabled = true;
                            _context.Users.Update(newUser);
                            await _context.SaveChangesAsync();
                        }
                    }
                    // The generated token is embedded in the verification email, and the link is
                    // built with the configured front-end URL.
                    var Token = _JwtToken.GenerateToken(newUser);
                    // current URL comes from the appsettings
                    string fUrl = _configuration["FrontEndURL:URL"] ?? "";
                    // Looks up the organization by the user's ActiveOrganizationId. If none
                    // matches, the name and logo passed to the email become empty strings.
                    var organization = await _context.Organizations.Where(query => query.Id == newUser.ActiveOrganizationId).FirstOrDefaultAsync();
                    var orgName = organization != null ? organization.Name : "";
                    var orgLogo = organization?.Logo ?? "";
                    if (!string.IsNullOrEmpty(orgLogo))
                    {
                        // Copies the logo object to the public bucket under the same path. The
                        // returned FilePath then replaces the stored path for use in the email
                        // only.
                        var copyResponse = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", orgLogo, orgLogo);
                        orgLogo = copyResponse.FilePath;
                    }

                    string verifyAccountEmailTemplate = VerifyEmailTemplate.GetTemplate(fUrl, Token, orgName, orgLogo);
                    // Hangfire captures the call and its argument values now and runs it on a
                    // background worker, so sending the email does not delay or fail this request.
                    BackgroundJob.Enqueue(() => _mailSender.SendEmail(newUser.Email, "Welcome to EzSignDocu", verifyAccountEmailTemplate));

                    // create organzation card indexing
                    //Email cards
                    var CardNames = new List<string> { "Sent Documents", "Draft Documents", "Declined Documents", "Expired Documents", "Completed Documents", "Viewed Documents", "Revised Documents", "Cancelled Documents" };
                    // The counter is shared by whichever branch runs. The eight card names receive
                    // indexes 1 through 8 in list order, for example Sent Documents gets 1 and
                    // Cancelled Documents gets 8.
                    int index = 1;
                    // Either condition sends the request down the generated-organization path,
                    // which returns before the request-detail organization below is ever built.
                    if (request.OrganizationDetail == false || request.AccountType == e_signature_dotnet.Configurations.Enums.UserLoginTypeEnum.Solo)
                    {
                        // The name is built from the user's first and last name plus a fixed
                        // suffix. Every other field gets a fixed placeholder value.
                        var DummyorganizationDetail = new Organization
                        {
                            Name = $"{newUser.FirstName} {newUser.LastName} - (SoloProfessional)",
                            Address = "",
                            City = "",
                            Country = "",
                            PhoneNumber = "",
                            Industry = "healthcare",
                            IndustryType = "",
                            ExpectedNumberOfUsers = "1-10",
                            NumberOfEmployees = "1-10",
                            CountryCode = "US-1",
                            State = "",
                            OrganizationZipCode = "",
                            User = newUser
                        };
                        _context.Organizations.Add(DummyorganizationDetail);
                        // Saving here assigns the organization Id that the workspace row needs.
                        await _context.SaveChangesAsync();

                        // create a new dummy workspace
                        var workspace = new Workspace
                        {
                            Title = $"{newUser.FirstName} {newUser.LastName} - (Workspace)",
                            Email = request.Email,
                            OrganizationId = DummyorganizationDetail.Id,
                            IsDeleted = false
                        };
                        _context.Workspaces.Add(workspace);
                        await _context.SaveChangesAsync();

                        // Collects this user's non-deleted workspaces in the same organization. A
                        // new link is marked selected only when this list is empty, so a count of
                        // 0 gives IsSelected true.
                        var userWorkspaces = await _context.UserWorkspaces
                           .Include(x => x.Workspace)
                           .Where(uw => uw.UserId == newUser.Id && uw.Workspace.OrganizationId == workspace.OrganizationId && !uw.Workspace.IsDeleted)
                           .ToListAsync();

                        // Primary or Parent user id
                        var primaryUserId = newUser.ParentId ?? newUser.Id;

                        // When a parent exists, the parent is linked to the new workspace as well,
                        // so both accounts can reach it.
                        if (primaryUserId != newUser.Id)
                        {
                            // add the dummy workspace for the user
                            var UserWorkspace = new UserWorkspace
                            {
                                UserId = primaryUserId,
                                WorkspaceId = workspace.Id,
                                IsSelected = userWorkspaces.Count > 0 ? false : true
                            };
                            _context.UserWorkspaces.Add(UserWorkspace);
                            await _context.SaveChangesAsync();
                        }
                        // add the dummy workspace for the user
                        var DummyUserWorkspace = new UserWorkspace
                        {
                            UserId = newUser.Id,
                            WorkspaceId = workspace.Id,
                            IsSelected = userWorkspaces.Count > 0 ? false : true
                        };
                        _context.UserWorkspaces.Add(DummyUserWorkspace);
                        await _context.SaveChangesAsync();
                        // The active organization is set only after the workspace links are saved,
                        // so it points at the generated organization.
                        newUser.ActiveOrganizationId = DummyorganizationDetail.Id;
                        _context.Users.Update(newUser);
                        await _context.SaveChangesAsync();

                        // Each card row is saved on its own, and the index is incremented after
                        // every insert.
                        foreach (var card in CardNames)
                        {
                            var cardIndexing = new OrganizationCardIndexing();
                            cardIndexing.CardName = card;
                            cardIndexing.OrganizationId = DummyorganizationDetail.Id;
                            cardIndexing.Index = index;
                            _context.organizationCardIndexings.Add(cardIndexing);
                            await _context.SaveChangesAsync();
                            index++;
                        }

                        // Commits the organization, workspace, links and cards together before the
                        // success response is returned.
                        await transaction.CommitAsync();

                        return Ok(new { Message = "Please check your email to verify your address and activate your account.", Data = request });
                    }

                    // IndustryType is kept only when the industry is "other"; for any other
                    // industry it is stored as an empty string.
                    var organizationDetail = new Organization
                    {
                        Name = request.OrganizationName,
                        Address = request.OrganizationAddress,
                        City = request.OrganizationCity,
                        Country = request.OrganizationCountry,
                        CountryCode = request.OrganizationCountryCode,
                        PhoneNumber = request.OrganizationPhoneNumber,
                        State = request.OrganizationState,
                        Industry = request.OrganizationIndustry,
                        IndustryType = request.OrganizationIndustry == "other" ? request.OrganizationIndustryType : "",
                        NumberOfEmployees = request.OrganizationNumberOfEmployees,
                        ExpectedNumberOfUsers = request.organizationExpectedUsers,
                        OrganizationZipCode = request.OrganizationZipCode,
                        User = newUser
                    };

                    // The upload folder comes from configuration. Only a 200 status sets the logo;
                    // any other status leaves Logo unset and registration continues.
                    string OrganizationProfilePath = _configuration["FilePaths:OrganizationProfile"];
                    var profile_uploadResponse = await _uploadFileService.UploadFile(OrganizationProfilePath, request.Logo);
                    if (profile_uploadResponse.StatusCode == StatusCodes.Status200OK)
                    {
                        organizationDetail.Logo = profile_uploadResponse.FilePath;
                    }
                    _context.Organizations.Add(organizationDetail);
                    // This save assigns organizationDetail.Id, which the user update and the card
                    // rows below use.
                    await _context.SaveChangesAsync();


                    newUser.ActiveOrganizationId = organizationDetail.Id;
                    _context.Users.Update(newUser);
                    await _context.SaveChangesAsync();

                    foreach (var card in CardNames)
                    {
                        var cardIndexing = new OrganizationCardIndexing();
                        cardIndexing.CardName = card;
                        cardIndexing.OrganizationId = organizationDetail.Id;
                        cardIndexing.Index = index;
                        _context.organizationCardIndexings.Add(cardIndexing);
                        await _context.SaveChangesAsync();
                        index++;
                    }
                    // Commits everything written in this path. An exception before this point
                    // triggers the rollback below instead.
                    await transaction.CommitAsync();
                    return Ok(new { Message = "Please check your email to verify your address and activate your account.", Data = request });
                }
                catch (Exception)
                {
                    // The bare throw rethrows after rollback and keeps the original stack trace
                    // for the caller.
                    await transaction.RollbackAsync();
                    throw;
                }
            }
        }
    }
}
