/*
 * Kinds of OTP; MFAOTP, value 0, is its only member.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.Configurations.Enums
{
    public enum OtpType
    {
        [Display(Name = "MFAOTP")]
        MFAOTP = 0,
    }
}
