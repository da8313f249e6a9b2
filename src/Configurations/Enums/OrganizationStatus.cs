/*
 * Organization states numbered Inactive 0 to Pending 3. Inactive is 0 here but 2 in GeneralStatus,
 * so an integer cast between the two enums does not match names.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum OrganizationStatus
    {
        [Display(Name = "Inactive")]
        Inactive,

        [Display(Name = "Active")]
        Active,

        [Display(Name = "Blocked")]
        Blocked,

        [Display(Name = "Pending")]
        Pending
    }
}
