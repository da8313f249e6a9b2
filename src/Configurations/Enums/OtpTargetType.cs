/*
 * OTP target kinds Email (0) and PhoneNumber (1), with display names equal to member names.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.Configurations.Enums
{
    public enum OtpTargetType
    {
        [Display(Name = "Email")]
        Email = 0,
        [Display(Name = "PhoneNumber")]
        PhoneNumber = 1,
    }
}
