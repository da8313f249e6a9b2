/*
 * Login kind of a user: Solo (0) or Organization (1).
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum UserLoginTypeEnum
    {
        [Display(Name = "Solo")]
        Solo,

        [Display(Name = "Organization")]
        Organization
    }
}
