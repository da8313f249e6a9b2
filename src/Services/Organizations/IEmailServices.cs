/*
 * Declares the three passcode-email operations, so callers can request deletion or creation codes
 * without knowing the templates or mail-sending details.
 */
using e_signature_dotnet.Models;
using System.Threading.Tasks;

namespace e_signature_dotnet.src.Services.Organizations
{
    public interface IEmailServices
    {
        Task SendOTPForWorkspaceDeletion(string orgName, string email, string otp, string entity, string orgLogo);
        Task SendOTPEmailAsync(string entity, string email, string otp, string orgLogo);
        Task SendOTPCreationEmailAsync(string entity, string email, string otp, string orgLogo);
    }
    
}
