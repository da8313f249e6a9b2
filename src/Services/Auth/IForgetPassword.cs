/*
 * Password reset: ForgotPass takes the email plus a reset URL and a base URL, ForgetPasswordToken
 * produces a token string for a user synchronously, and GetReset takes the reset DTO.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Auth;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Services.Auth
{
    public interface IForgetPassword
    {
        Task<IActionResult> ForgotPass(string email, string resetPasswordUrl, string baseUrl);
        Task<IActionResult> GetReset(ResetPasswordDto resetPasswordDto);
        string ForgetPasswordToken(User user);
        Task SendEmailAsync(string email, string subject, string message);
    }
}
