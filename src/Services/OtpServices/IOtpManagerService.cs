/*
 * Declares request-level OTP operations: sending a code, checking one, and marking MFA as
 * verified, each reporting its outcome as a ResponseType.
 */
using e_signature_dotnet.src.DTO.Otp;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Services.OtpServices
{
    public interface IOtpManagerService
    {
        Task<ResponseType> SendOtpAsync(SendOtpRequest request);

        Task<ResponseType> VerifyOtpAsync(VerifyOtpRequest request);

        /// <summary>
        /// Takes no parameters, so the request carries no user id or code.
        /// </summary>
        Task<ResponseType> MarkMfaVerifiedAsync();
    }
}
