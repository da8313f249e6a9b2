/*
 * Names the channels for chat notifications: Email is 0, Sms 1, Both 2.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum ChatNotificationMedium {
        [Display(Name = "Email")]
        Email,
        [Display(Name = "Sms")]
        Sms,
        [Display(Name = "Both")]
        Both
    }
}
