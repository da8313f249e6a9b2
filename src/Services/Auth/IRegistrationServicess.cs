/*
 * Registration returns an ActionResult typed on the same DTO it receives.
 */
using e_signature_dotnet.DTO.Auth;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Services.Auth
{
    public interface IRegistrationServicess
    {
        Task<ActionResult<RegisterDto>> GetRegistered(RegisterDto request);
    }
}
