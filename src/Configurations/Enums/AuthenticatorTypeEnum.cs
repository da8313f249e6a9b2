/*
 * Authenticator choices with fixed integer values 0 to 2 and display names matching member names.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.Configurations.Enums
{
    public enum AuthenticatorTypeEnum
    {
        [Display(Name = "Google")]
        Google = 0,
        [Display(Name = "Microsoft")]
        Microsoft = 1,
        [Display(Name = "Authy")]
        Authy = 2,
    }
}
