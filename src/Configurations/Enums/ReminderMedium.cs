/*
 * Reminder channels: Email 0, Sms 1, Both 2. This is the same numbering as the other medium enums.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum ReminderMedium
    {
        [Display(Name = "Email")]
        Email,
        [Display(Name = "Sms")]
        Sms,
        [Display(Name = "Both")]
        Both,
    }

}
