/*
 * Exposes two authenticated JSON POST endpoints under api/Otp, send-otp and verify-otp, that hand
 * OTP requests to an injected IOtpManagerService. Each action rejects a null body with a 400
 * ResponseType; otherwise it awaits the service and returns the service's ResponseType, using that
 * result's own StatusCode as the HTTP status.
 */
using e_signature_dotnet.src.DTO.Otp;
using e_signature_dotnet.src.Services.OtpServices;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.Controllers.Otp
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class OtpController : ControllerBase
    {
        private readonly IOtpManagerService _service;

        public OtpController(IOtpManagerService service)
        {
            _service = service;
        }
        [HttpPost("send-otp")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ResponseType), 200)] // OK
        [ProducesResponseType(typeof(ResponseType), 400)] // Bad Request
        [ProducesResponseType(typeof(ResponseType), 401)] // Unauthorized
        [ProducesResponseType(typeof(ResponseType), 404)] // Not Found
        [ProducesResponseType(typeof(ResponseType), 500)] // Internal Server Error
        public async Task<IActionResult> SendOtpAsync([FromBody] SendOtpRequest request)
        {
            // A JSON null body binds to null, so this check keeps a null request from reaching the
            // service.
            if (request == null)
            {
                return BadRequest(new ResponseType
                {
                    StatusCode = 400,
                    Message = "Request cannot be null."
                });
            }

            var result = await _service.SendOtpAsync(request);
            // The HTTP status always matches the body, so a result with StatusCode 404 is sent as
            // HTTP 404.
            return StatusCode(result.StatusCode, result);
        }
        [HttpPost("verify-otp")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(ResponseType), 202)] // Accepted        
        [ProducesResponseType(typeof(ResponseType), 400)] // Bad Request
        [ProducesResponseType(typeof(ResponseType), 401)] // Unauthorized
        [ProducesResponseType(typeof(ResponseType), 404)] // Not Found
        [ProducesResponseType(typeof(ResponseType), 500)] // Internal Server Error
        public async Task<IActionResult> VerifyOtp([FromBody] VerifyOtpRequest request)
        {
            if (request == null)
            {
                return BadRequest(new ResponseType
                {
                    StatusCode = 400,
                    Message = "Request cannot be null."
                });
            }

            var result = await _service.VerifyOtpAsync(request);
            // The declared success status is 202, but the actual status is whatever StatusCode the
            // service sets in its result.
            return StatusCode(result.StatusCode, result);
        }
    }
}
