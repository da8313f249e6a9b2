/*
 * Sign-in and session contract: user and admin login return ExpandoObject, Me loads by id,
 * TwoFactorAuthentication and DisableTwoFactorAuth take the same DTO, and Logout is synchronous,
 * taking only a token. VerifyAccount takes no argument.
 */
using e_signature_dotnet.DTO.Auth;
using e_signature_dotnet.src.DTO.Auth;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Dynamic;

namespace e_signature_dotnet.src.Services.Auth
{

    public interface IGetLogin
    {
        Task<ExpandoObject> ResendEmail(ResendEmailDto resendEmailDto);
        Task<ExpandoObject> Login(LoginDto request);
        Task<ExpandoObject> AdminLogin(LoginDto request);
        Task<ResponseType> Me(int id);

        IActionResult Logout(string token);
        Task<ResponseType> TwoFactorAuthentication(TwoFactorAuthDto data);
        Task<ResponseType> VerifyAccount();
        Task<ResponseType> DisableTwoFactorAuth(TwoFactorAuthDto dto);
    }
}
