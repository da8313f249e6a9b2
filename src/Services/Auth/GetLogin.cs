using System.Diagnostics;
using System.Dynamic;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.DTO.Auth;
using e_signature_dotnet.DTO.Auth.Response;
using e_signature_dotnet.DTO.BusinessSetup;
using e_signature_dotnet.Models.Staff;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.src.Utils.ConifgOptions;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.Utils.ObjectStorage;
using e_signature_dotnet.Utils.PasswordUtils;
using e_signature_dotnet.Utils.ResponseBody;
using e_signature_dotnet.Utils.TokenClaims;
using MailKit.Security;
using Microsoft.AspNetCore.Mvc;
using e_signature_dotnet.src.Services.Document.Staff;
using Microsoft.EntityFrameworkCore;
using Microsoft.OpenApi.Extensions;
using Newtonsoft.Json;
using MimeKit;
using System.Data;
using e_signature_dotnet.Utils.Services.UploadDetails;

namespace e_signature_dotnet.src.Services.Auth;

public partial class GetLogin : ControllerBase, IGetLogin
{
    private readonly DatabaseContext _context;
    private readonly IConfiguration _configuration;
    private readonly IForgetPassword _forgetPassword;
    private readonly IJwtToken _jwtToken;
    private readonly IMailSender _mailSender;
    private readonly IObjectStorageService _objectStorage;
    private readonly IWebHostEnvironment _environment;
    private readonly IGoogleStorage _googleStorage;
    private readonly GCSConfigOptions _options;
    private readonly ITimezoneHelper _timezoneHelper;

    public GetLogin(DatabaseContext contex, IConfiguration configuration, IForgetPassword forgetPassword, IObjectStorageService objectStorage, IJwtToken jwtToken, IMailSender mailSender, IWebHostEnvironment environment, IGoogleStorage googleStorage, Microsoft.Extensions.Options.IOptions<GCSConfigOptions> options, ITimezoneHelper timezoneHelper)
    {
        _context = contex;
        _configuration = configuration;
        _forgetPassword = forgetPassword;
        _objectStorage = objectStorage;
        _jwtToken = jwtToken;
        _mailSender = mailSender;
        _environment = environment;
        _googleStorage = googleStorage;
        _options = options.Value;
        _timezoneHelper = timezoneHelper;
    }

    public async Task<ExpandoObject> Login(LoginDto request)
    {
        dynamic result = new ExpandoObject();
        result.response = new ExpandoObject();
        result.status = Status.LOGIN_SUCCESS;

        try
        {
            dynamic response = result.response;

            var user = await _context.Staff
            .Include(t => t.CompanyComponentRole)
            .FirstOrDefaultAsync(new HelpingMethods().GetAllStaffsAvailableFilterExpression(request.EmailAddress!));

            if (user == null)
            {
                result.response = response;
                result.status = Status.USER_NOT_FOUND;
            }
            else if (user.IsActive == false)
            {
                result.response = response;
                result.status = Status.USER_IS_INACTIVE;
            }
            else
            {
                // Handle SUPERUSER vs STAFF user types
                bool isSuperuser = user.UserType == UserType.SUPERUSER;
                var companySetup = isSuperuser ? null : 
                    await _context.CompanySetup.FirstOrDefaultAsync(t => t.Id == user.CompanyId);
                
                if (user.IsFirstTimeLogin ?? false)
                {
                    bool hasPendingPasswordExpiration = false;
                    if (user.PasswordDuration != null && user.PasswordExpiration != null)
                    {
                        hasPendingPasswordExpiration = isSuperuser || companySetup!.EnablePasswordDuration == true;
                    }
                    
                    if (hasPendingPasswordExpiration)
                    {
                        string expiryMessage = $"Your password is expiring in {user.PasswordDuration} days, please reset your password";
                        result.response = new { User = user, Message = expiryMessage };
                        result.status = Status.WARNING;
                    }
                    else
                    {
                        result.response = new { User = user };
                        result.status = Status.FIRST_TIME_LOGIN;
                    }
                }

                PasswordHasher passwordHasher = new();
                if (user.IsBlocked != true && passwordHasher.ValidatePasswordHash(request.Password, user.PasswordHash))
                {
                    if (user.IsFirstTimeLogin == false && user.PasswordExpiration != null && user.PasswordDuration != null)
                    {
                        DateTime expires = user.PasswordExpiration.Value.AddDays((double)user.PasswordDuration);
                        
                        if (DateTime.Now > expires)
                        {
                            result.response = new { User = user };
                            result.status = Status.PASSWORD_EXPIRED;
                        }
                        else if ((isSuperuser || companySetup!.EnablePasswordDuration == true) && Math.Ceiling((expires - DateTime.Now).TotalDays) < 10)
                        {
                            string expiryMessage = $"Your password is expiring in {Math.Ceiling((expires - DateTime.Now).TotalDays)} days, please reset your password";
                            result.response = new { User = user, Message = expiryMessage };
                            result.status = Status.WARNING;
                        }
                    }

                    var device = request.Device ?? "user_device";
                    var browser = request.Browser ?? "user_browser";

                    var reponse_ = new LoginResponseDto(user);

                    List<string> userModuleIds;
                    
                    if (isSuperuser)
                    {
                        // SUPERUSER gets ALL subscribed modules
                        var getAllSubscribedModules = await _context.PlansSplitOffModules
                            .Where(t => t.SubscriptionId == user.SubscriptionId)
                            .Select(t => t.SubscriptionModule!.Name)
                            .ToListAsync();

                        var getAllUserModules = await _context.Module
                            .Include(t => t.ChildModules)
                            .Where(t => getAllSubscribedModules.Any(app => app == t.Name) && t.IsEnabled == true)
                            .ToListAsync();
                        
                        userModuleIds = getAllUserModules.Select(t => t.Id).ToList();
                        reponse_.Modules = getAllUserModules;
                    }
                    else
                    {
                        // STAFF gets only assigned modules
                        var staffComponentRole = reponse_.CompanyComponentRole;
                        var assignedModules = staffComponentRole!.Modules;
                        var enabledUserModules = assignedModules.Where(t => t.IsEnabled == true)
                            .Select(t => t.ModuleId)
                            .ToList();

                        userModuleIds = enabledUserModules!;

                        var getAllUserModules = await _context.Module
                            .Include(t => t.ChildModules)
                            .Where(t => enabledUserModules.Contains(t.Id))
                            .ToListAsync();
                        reponse_.Modules = getAllUserModules;
                    }

                    var cachek = new CacheKeyGenerator();
                    string pattern = cachek.GetLoggedInUserPattern(device, browser,
                        user.CompanyId!, user.Id, user.EmailAddress!, user.OtherName!);

                    var xc = new RedisHelper();
                    if (await xc.RedisExistsAsync(pattern))
                        await xc.RemoveRedisKeyAsync(pattern);

                    _jwtToken.GenerateToken(user, device, browser, userModuleIds);
                    response = new
                    {
                        Results = reponse_,
                        Claims = new
                        {
                            Id = user.Id,
                            FirstName = user.FirstName,
                            OtherName = user.OtherName,
                            Email = user.EmailAddress,
                            CompanyId = user.CompanyId,
                            Modules = userModuleIds,
                            Device = device,
                            Browser = browser,
                            Approvals = reponse_.CompanyComponentRole!.Permissions.Select(t =>
                                new
                                {
                                    ModuleId = t.ModuleId,
                                    Description = t.Description
                                }
                            ).ToList()
                        }
                    };

                    result.response = response;
                    result.status = request.ThirdParty == true ? Status.THIRD_PARTY_LOGIN_SUCCESS : Status.LOGIN_SUCCESS;
                }
                else
                {
                    ++user.WrongLoginAttemptCount;
                    if (user.IsBlocked == false)
                    {
                        user.IsBlocked = user.WrongLoginAttemptCount >= user.MAX_WRONG_LOGIN_ATTEMPT_COUNT;
                    }
                    result.response = response;
                    result.status = Status.INVALID_LOGIN_DETAILS;
                }

                _context.Staff.Update(user);
                await _context.SaveChangesAsync();

                new AuditTrailService(_context).SaveAuditTrail(new AppAudit
                {
                    CompanyId = user.CompanyId,
                    StaffId = user.Id,
                    Module = "Authentication",
                    Activity = $"{user.FirstName} {user.OtherName} attempted login",
                    OldData = "",
                    NewData = "",
                    ActionType = "Login"
                });
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Here is the exception " + e.Message);
            result = new ExpandoObject();
            result.response = new ExpandoObject();
            result.status = Status.FAILURE;
        }
        return result;
    }
}
