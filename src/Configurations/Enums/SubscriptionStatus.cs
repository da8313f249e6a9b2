/*
 * Subscription states with Display labels; Expired is 0, so an unset status reads as Expired, and
 * FreeTrial's label is not its member name, so label text and ToString differ for it.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.Configurations.Enums;

public enum SubscriptionStatus
{
    [Display(Name = "Expired")]
    Expired,

    [Display(Name = "Renewed")]
    Renewed,

    [Display(Name = "Subscribed")]
    Subscribed,

    [Display(Name="Cancelled")]
    Cancelled,

    [Display(Name = "Free Trail")]
    FreeTrial,
}
