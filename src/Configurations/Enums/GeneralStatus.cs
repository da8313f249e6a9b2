/*
 * Statuses numbered Unverified 0 through Pending 5. The second member is lowercase, so its
 * ToString gives "verified" while its Display name reads "Verified".
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum GeneralStatus
    {
        [Display(Name = "Unverified")]
        Unverified,

        [Display(Name = "Verified")]
        verified,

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
