/*
 * Payment states numbered Paid 0, Unpaid 1, Expired 2, Extended 3, Trail 4. Each Display text
 * matches its member name.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum PaymentStatus
    {
        [Display(Name = "Paid")]
        Paid,

        [Display(Name = "Unpaid")]
        Unpaid,

        [Display(Name = "Expired")]
        Expired,

        [Display(Name = "Extended")]
        Extended,

        [Display(Name = "Trail")]
        Trail,
    }
}
