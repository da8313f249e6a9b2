/*
 * Lists the read-state filters that can be applied to notifications, each paired with a display
 * label.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums;

public enum NotificationFilterType
{
    [Display(Name = "All")]
    All = 0,
    [Display(Name = "Read")]
    Read = 1,
    [Display(Name = "Unread")]
    Unread = 2
}
