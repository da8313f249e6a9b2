/*
 * Audience choices: MeAndOthers 0, MeOnly 1, OthersOnly 2. An unset field therefore defaults to
 * MeAndOthers.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum ToWhome
    {
        [Display(Name = "MeAndOthers")]
        MeAndOthers,
        [Display(Name = "MeOnly")]
        MeOnly,
        [Display(Name = "OthersOnly")]
        OthersOnly
    }
}
