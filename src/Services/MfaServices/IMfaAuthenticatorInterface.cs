/*
 * Authenticator setup contract extending IAppService; key lookup and removal take a user id
 * request, while adding takes a token request.
 */
using e_signature_dotnet.src.DTO.Mfa;
using e_signature_dotnet.Utils;
namespace e_signature_dotnet.src.Services.MfaServices
{
    public interface IMfaAuthenticatorInterface : IAppService
    {
        Task<ResponseType> GetAuthenticatorKeyAsync(ProfileUserIdRequest request);

        Task<ResponseType> AddAuthenticatorAsync(CreateMfaAuthTokenRequest request);

        Task<ResponseType> RemoveAuthenticatorAsync(ProfileUserIdRequest request);
    }
}
