/*
 * Exposes Stripe setting endpoints at api/StripeSetting for authenticated callers. A GET returns
 * all settings from the injected service, and a POST fetches settings for the caller using the
 * posted ViewStripeSettingDto. The caller's id comes from the "Uid" claim through a helper that
 * falls back to 0.
 */
using e_signature_dotnet.src.DTO.StripeSettingDto;
using e_signature_dotnet.src.Services.StripeSettingServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace e_signature_dotnet.src.Controllers.StripeSettingController
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class StripeSettingController : ControllerBase
    {
            private readonly IStripeSettingServices _stripeSettingServices;

            public StripeSettingController(IStripeSettingServices stripeSettingServices)
            {
                _stripeSettingServices = stripeSettingServices;
            }

            [HttpGet]
            public async Task<IActionResult> GetAllStripeSettingsAsync()
            {
                var stripeSettings = await _stripeSettingServices.GetAllStripeSettingsAsync();
                // Only a null result yields 404; any non-null result is returned with 200.
                if (stripeSettings != null)
                {
                    return Ok(stripeSettings);
                }

                return NotFound();
            }


        [HttpPost]
        public async Task<object> GetStripeSettingsAsync(ViewStripeSettingDto viewStripeSettingDto)
        {
            var identity = HttpContext.User.Identity as ClaimsIdentity;
            int userId = GetUserIdFromClaimsIdentity(identity);
            var result = await _stripeSettingServices.GetStripeSettingsAsync(userId, viewStripeSettingDto);
            return result;
        }

        /// <summary>
        /// Returns the integer value of the first Uid claim, or 0 when the claim is missing or not
        /// an integer. For example, "42" gives 42 and "abc" gives 0.
        /// </summary>
        private int GetUserIdFromClaimsIdentity(ClaimsIdentity identity)
        {
            var uidClaim = identity.FindFirst("Uid");
            if (uidClaim != null && int.TryParse(uidClaim.Value, out int userId))
            {
                return userId;
            }

            return 0;
        }  
    }
}
