/*
 * Channels for status notifications, numbered Email 0, Sms 1, Both 2 like ReminderMedium.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum StatusNotificationMedium
    {
        [Display(Name = "Email")]
        Email,
        [Display(Name = "Sms")]
        Sms,
        [Display(Name = "Both")]
        Both,
    }

}
