/*
 * Declares creating a one-time code for a user, target and OTP type with a set lifetime, and
 * checking a submitted code for the same user, target and type as a bool.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;

namespace e_signature_dotnet.src.Services.OtpServices
{
    public interface IOtpCodeService
    {
        Task<OtpCode> GenerateAsync(
            int userId,
            OtpTargetType target,
            OtpType type,
            TimeSpan expiresIn);

        Task<bool> VerifyAsync(
            int userId,
            OtpTargetType target,
            OtpType type,
            string code);
    }
}
