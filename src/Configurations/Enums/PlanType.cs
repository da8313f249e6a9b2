/*
 * Billing period of a plan: Monthly (0) or Yearly (1).
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum PlanType
    {
        [Display(Name = "Monthly")]
        Monthly,

        [Display(Name = "Yearly")]
        Yearly,
    }
}
