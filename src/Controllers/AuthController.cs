using System.Dynamic;
using e_signature_dotnet.DTO.Auth;
using e_signature_dotnet.src.DTO.Auth;
using e_signature_dotnet.src.Middleware;
using e_signature_dotnet.src.Services.Auth;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Controllers
{
    /// <summary>
    /// Sign-up, sign-in and the account's session. Each reply carries the status code the service
    /// gave. The actions under [Authorize] take the link token of a mail as bearer token too.
    /// </summary>
    [Route("api/auth")]
    [ApiController]
    public class AuthController : ControllerBase
    {
        private readonly IGetLogin _getLogin;
        private readonly IRegistrationServicess _registrationServicess;
        private readonly IForgetPassword _forgetPassword;
        private readonly IConfiguration _configuration;

        public AuthController(IGetLogin getLogin, IRegistrationServicess registrationServicess, IForgetPassword forgetPassword, IConfiguration configuration)
        {
            _getLogin = getLogin;
            _registrationServicess = registrationServicess;
            _forgetPassword = forgetPassword;
            _configuration = configuration;
        }

        [HttpPost("register")]
        public async Task<ActionResult<RegisterDto>> Register([FromForm] RegisterDto request)
        {
            return await _registrationServicess.GetRegistered(request);
        }

        [HttpPost("login")]
        public async Task<IActionResult> Login(LoginDto request)
        {
            return WithStatusCode(await _getLogin.Login(request));
        }

        [HttpPost("admin-login")]
        public async Task<IActionResult> AdminLogin(LoginDto request)
        {
            return WithStatusCode(await _getLogin.AdminLogin(request));
        }

        [HttpPost("resend-email")]
        public async Task<IActionResult> ResendEmail(ResendEmailDto request)
        {
            return WithStatusCode(await _getLogin.ResendEmail(request));
        }

        [Authorize]
        [HttpGet("me")]
        public async Task<IActionResult> Me()
        {
            var result = await _getLogin.Me(int.Parse(HttpContext.User.FindFirst("Uid").Value));
            return StatusCode(result.StatusCode, result);
        }

        [Authorize]
        [HttpPost("logout")]
        public IActionResult Logout()
        {
            return _getLogin.Logout(TokenBlacklistMiddleware.GetBearerToken(Request));
        }

        [Authorize]
        [HttpPost("verify-account")]
        public async Task<IActionResult> VerifyAccount()
        {
            var result = await _getLogin.VerifyAccount();
            return StatusCode(result.StatusCode, result);
        }

        [Authorize]
        [HttpPost("two-factor-auth")]
        public async Task<IActionResult> TwoFactorAuthentication(TwoFactorAuthDto request)
        {
            var result = await _getLogin.TwoFactorAuthentication(request);
            return StatusCode(result.StatusCode, result);
        }

        [Authorize]
        [HttpPost("disable-two-factor-auth")]
        public async Task<IActionResult> DisableTwoFactorAuth(TwoFactorAuthDto request)
        {
            var result = await _getLogin.DisableTwoFactorAuth(request);
            return StatusCode(result.StatusCode, result);
        }

        [HttpPost("forgot-password")]
        public async Task<IActionResult> ForgotPassword(ForgotPasswordDto request)
        {
            return await _forgetPassword.ForgotPass(request.Email, "auth/reset-password", _configuration["FrontEndURL:URL"] ?? "");
        }

        [Authorize]
        [HttpPost("reset-password")]
        public async Task<IActionResult> ResetPassword(ResetPasswordDto request)
        {
            return await _forgetPassword.GetReset(request);
        }

        private IActionResult WithStatusCode(ExpandoObject result)
        {
            return StatusCode((int)((IDictionary<string, object?>)result)["StatusCode"]!, result);
        }
    }
}
