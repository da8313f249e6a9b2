/*
 * Default or custom logout timeout; explicit values keep each member's integer fixed.
 */
using System.ComponentModel.DataAnnotations;
namespace e_signature_dotnet.src.Configurations.Enums
{
    public enum LogoutTimeoutTypeEnum
    {
        [Display(Name = "Default")]
        Default = 0,

        [Display(Name = "Custom")]
        Custom = 1,
    }
}
