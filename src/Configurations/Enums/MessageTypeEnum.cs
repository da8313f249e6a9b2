/*
 * Tags a chat entry as a Message (0) or a Notification (1).
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum MessageTypeEnum {
        [Display(Name = "Message")]
        Message,
        [Display(Name = "Notification")]
        Notification
    }
}
