/*
 * Bodies to send and then verify a one-time code. Both name the target and kind, and verify adds
 * the code.
 */
using e_signature_dotnet.src.Configurations.Enums;

namespace e_signature_dotnet.src.DTO.Otp
{
    public class SendOtpRequest
    {
        public OtpTargetType TargetType { get; set; }
        public OtpType OtpType { get; set; }
    }

    public class VerifyOtpRequest
    {
        public OtpTargetType TargetType { get; set; }
        public OtpType OtpType { get; set; }
        public string OtpCode { get; set; }
    }
}
