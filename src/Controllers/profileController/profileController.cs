/*
 * Serves the signed-in user's own profile endpoints: reading and updating profile data and images,
 * cover images, a profile OTP, email and password verification sequence, and MFA, 2FA and session
 * settings. Each action hands its input to IProfileServices, or to IOtpManagerService for MFA
 * completion, and turns the service's result into the HTTP response. Most actions use
 * StatusCode(result.StatusCode, result) or the ToActionResult extension for that. Only
 * GetProfileAsync and UpdateProfile read the user ID from the "Uid" claim here; the other actions
 * pass no user ID, so any user context they need is resolved inside the services. The whole
 * controller requires authentication.
 */
using e_signature_dotnet.DTO.Profile;
using e_signature_dotnet.src.DTO.Mfa;
using e_signature_dotnet.src.Services.OtpServices;
using e_signature_dotnet.src.Services.ProfileServices;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace e_signature_dotnet.src.Controllers.profileController
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize] 
    public class profileController : ControllerBase
    {
        private readonly IProfileServices _profileServices;
        /// <summary>
        /// Used only by VerifyMfaComplete; every other action goes through _profileServices.
        /// </summary>
        private readonly IOtpManagerService _otpManagerService;

        public profileController(IProfileServices profileServices, IOtpManagerService otpManagerService)
        {
            _profileServices = profileServices;
            _otpManagerService = otpManagerService;
        }

        [HttpGet]
        public async Task<IActionResult> GetProfileAsync()
        {
            try
            {
                // Extract Uid from the JWT token claims
                var uidClaim = User.FindFirst("Uid");
                
                // A missing claim or a value that does not parse as an int, for example "abc",
                // gives 400 without calling the service.
                if (uidClaim != null && int.TryParse(uidClaim.Value, out int uid))
                {
                    // Fetch user details based on the Uid obtained from the JWT token claims
                    var userDetails = await _profileServices.GetProfileAsync(uid);
                    
                    // A null result from the service means no profile exists for that Uid and
                    // becomes 404.
                    if (userDetails != null)
                    {
                        return Ok(userDetails);
                    }
                    else
                    {
                        return NotFound("User profile not found");
                    }
                }
                else
                {
                    return BadRequest("Unable to extract user ID from claims");
                }
            }
            catch (Exception e)
            {
                // Any exception thrown while loading the profile is reported as 400 with its
                // message, not as 500.
                return BadRequest(new ErrorResponse<string>(e.Message));
            }
        }

        [HttpGet("get-cover-images")]
        public async Task<IActionResult> GetCoverImages()
        {
            var result = await _profileServices.GetCoverImages();
            // The service's own StatusCode becomes the HTTP status, and the whole result object,
            // status field included, is sent as the body.
            return StatusCode(result.StatusCode, result);
        }

        [HttpPut("update-cover-image")]
        public async Task<IActionResult> UpdateCoverImage(ProfileCoverImageUpdateDto updateDto)
        {
            var result = await _profileServices.UpdateCoverImage(updateDto);
            return StatusCode(result.StatusCode, result);
        }

        [HttpPut]
        public async Task<object> UpdateProfile([FromBody] UpdateProfileDto updateProfileDto)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            // A missing or unparseable Uid yields 0, and that 0 is passed to the service
            // unchecked.
            int userId = GetUserIdFromClaimsIdentity(identity);

            var result = await _profileServices.UpdateUserProfileAsync(userId, updateProfileDto);
            return StatusCode(result.StatusCode, result);
        }

        [HttpPut("UpdateProfileImage")]
        public async Task<IActionResult> UpdateProfileImage([FromForm] UpdateImageProfileDto updateImageProfileDto)
        {
            // The DTO is bound from form fields, so this endpoint expects a multipart or
            // form-encoded request, unlike the JSON-bodied updates.
            var result = await _profileServices.UpdateProfileImageAsync(updateImageProfileDto);
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("set-new-profile")]
        public async Task<object> SetNewProfile()
        {
            // This GET shares its route with the PUT below; the GET takes no input, while the PUT
            // sends a SetNewProfileDto.
            var result = await _profileServices.SetNewProfile();
            return StatusCode(result.StatusCode, result);
        }

        [HttpPut("set-new-profile")]
        public async Task<object> SetNewProfile(SetNewProfileDto setNewProfileDto)
        {
            var result = await _profileServices.SetNewProfile(setNewProfileDto);
            return StatusCode(result.StatusCode, result);
        }

        // ---- PROFILE OTP ---- //
        [HttpGet("prf-otp-code")]
        public async Task<object> PrfOtpCodeAsync(string otp)
        {
            // The OTP arrives as a query-string parameter, as do the email and password in the
            // next two actions.
            var result = await _profileServices.PrfVerifyOtpCodeAsync(otp);
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("prf-email")]
        public async Task<object> PrfEmailAsync(string email)
        {
            var result = await _profileServices.PrfEmailAsync(email);
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("prf-verify-pass")]
        public async Task<object> PrfVerifyPasswordAsync(string password)
        {
            var result = await _profileServices.PrfVerifyPasswordAsync(password);
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("prf-verify-new-otp")]
        public async Task<object> PrfVerifyNewOtpCodeAsync(string otp, string email)
        {
            // Takes both the new OTP and the email it was sent to, so the service can check the
            // code against that address.
            var result = await _profileServices.PrfVerifyNewOtpCodeAsync(otp, email);
            return StatusCode(result.StatusCode, result);
        }

        /// <summary>
        /// Returns the integer value of the first "Uid" claim, or 0 when the claim is absent or not
        /// an int; for example "42" gives 42 and "x1" gives 0.
        /// </summary>
        private int GetUserIdFromClaimsIdentity(ClaimsIdentity identity)
        {
            var uidClaim = identity.FindFirst("Uid");

            if (uidClaim != null && int.TryParse(uidClaim.Value, out var userId))
            {
                return userId;
            }

            // If unable to find or parse the user ID, return a default value.
            return 0;
        }

        /// <summary>
        /// Toggle enforced MFA setting for a user (company account only)
        /// </summary>
        [HttpPost("toggle-enforced-mfa")]
        [Consumes("application/json")]
        [Produces("application/json")]
        public async Task<IActionResult> ToggleEnforcedMfaAsync([FromBody] ToggleMfaRequest request)
        {
            var result = await _profileServices.ToggleEnforcedMfa(request);
            // ToActionResult converts the service result into the HTTP response, and the same
            // pattern is used by the MFA, 2FA and session actions below.
            return result.ToActionResult();
        }

        /// <summary>
        /// Enable MFA using user setting (individual account only)
        /// </summary>
        [HttpPost("enable-mfa")]
        [Consumes("application/json")]
        [Produces("application/json")]
        public async Task<IActionResult> EnableMfa([FromBody] EnableDisableMfaRequest request)
        {
            var result = await _profileServices.EnableMfa(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// Disable MFA using user setting (individual account only)
        /// </summary>
        [HttpPost("disable-mfa")]
        [Consumes("application/json")]
        [Produces("application/json")]
        public async Task<IActionResult> DisableMfa([FromBody] EnableDisableMfaRequest request)
        {
            var result = await _profileServices.DisableMfa(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// Update 2FA enabled status
        /// </summary>
        [HttpPut("update-2fa-enabled")]
        [Consumes("application/json")]
        [Produces("application/json")]
        public async Task<IActionResult> Update2FaEnabled([FromBody] Update2FaEnabledRequest request)
        {
            var result = await _profileServices.Update2FaEnabledAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// Configure MFA session behavior (timeout and time mode)
        /// </summary>
        [HttpPost("configure-mfa-session")]
        [Consumes("application/json")]
        [Produces("application/json")]
        public async Task<IActionResult> ConfigureMfaSessionAsync([FromBody] ConfigureMfaSessionRequest request)
        {
            var result = await _profileServices.ConfigureMfaSessionAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// Configure logout session behavior
        /// </summary>
        [HttpPost("configure-logout-session")]
        [Consumes("application/json")]
        [Produces("application/json")]
        public async Task<IActionResult> ConfigureLogoutSessionAsync([FromBody] ConfigureLogoutSessionRequest request)
        {
            var result = await _profileServices.ConfigureLogoutSessionAsync(request);
            return result.ToActionResult();
        }

        /// <summary>
        /// Mark MFA verification as complete (call after OTP is verified)
        /// This clears the consent screen flag
        /// </summary>
        [HttpPost("2fa/verify-complete")]
        [Consumes("application/json")]
        [Produces("application/json")]
        public async Task<IActionResult> VerifyMfaComplete()
        {
            // Reads no request body; the OTP manager marks the current caller's MFA verification
            // as done, and its status code is reused as the HTTP status.
            var result = await _otpManagerService.MarkMfaVerifiedAsync();
            return StatusCode(result.StatusCode, result);
        }
    }
}
