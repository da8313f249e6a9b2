/*
 * Expiry choices numbered 0 to 3. Only Never carries a Display name.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum ExpiryDayInterval
    {
        [Display(Name = "Never")]
         Never,
         
         SevenDays,
         FourteenDays,
         ThirtyDays,
    }
}
