/*
 * Holds the dependencies of the GetLogin controller: database context, configuration,
 * password-reset, token, mail, object and Google storage, hosting environment, storage options and
 * timezone services. Each is received through the constructor and kept in a read-only field.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.src.Utils.ConifgOptions;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.Utils.ObjectStorage;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.AspNetCore.Mvc;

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

    /// <summary>
    /// The constructor only assigns fields and does no validation, so a null argument is stored as
    /// is. The exception is options, whose Value is read at once and would throw if options were
    /// null.
    /// </summary>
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
        // Unwrapped once here, so later reads of _options see the value resolved at construction.
        _options = options.Value;
        _timezoneHelper = timezoneHelper;
    }
}
