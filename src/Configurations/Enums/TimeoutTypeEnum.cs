/*
 * Same members and values as LogoutTimeoutTypeEnum: Default is 0 and Custom is 1.
 */
using System.ComponentModel.DataAnnotations;
namespace e_signature_dotnet.src.Configurations.Enums
{
    public enum TimeoutTypeEnum
    {
        [Display(Name = "Default")]
        Default = 0,

        [Display(Name = "Custom")]
        Custom = 1,
    }
}
