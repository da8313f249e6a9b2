/*
 * Exposes three POST endpoints under api/authenticator that fetch, add and remove an
 * authenticator. Each hands its request body unchanged to the injected MFA service and turns the
 * service response into an HTTP result with ToActionResult.
 */
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.Extensions;
using e_signature_dotnet.src.DTO.Mfa;
using e_signature_dotnet.src.Services.MfaServices;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Controllers.Authenticator;

[ApiController]
[Microsoft.AspNetCore.Authorization.Authorize]
[Route("api/authenticator")]
public class AuthenticatorController : ControllerBase
{
    private readonly IMfaAuthenticatorInterface _service;

    public AuthenticatorController(IMfaAuthenticatorInterface service)
    {
        _service = service;
    }

    /// <summary>
    /// Fetching the key uses POST, so the user id travels in the JSON body rather than the URL.
    /// </summary>
    [HttpPost("auth-token")]
    public async Task<IActionResult> GetCodeAsync([FromBody] ProfileUserIdRequest request)
    {
        var response = await _service.GetAuthenticatorKeyAsync(request);

        return response.ToActionResult();
    }

    [HttpPost("set-auth-token")]
    public async Task<IActionResult> CreateCodeAsync([FromBody] CreateMfaAuthTokenRequest request)
    {
        var response = await _service.AddAuthenticatorAsync(request);

        return response.ToActionResult();
    }

    [HttpPost("remove-auth-token")]
    public async Task<IActionResult> RemoveAuthenticatorAsync([FromBody] ProfileUserIdRequest request)
    {
        var response = await _service.RemoveAuthenticatorAsync(request);

        return response.ToActionResult();
    }
}
