/*
 * Two invitation states with Display labels; Pending is 0, so it is the default value.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.Configurations.Enums;

public enum InvitationStatusEnum
{
    [Display(Name = "Pending")]
    Pending,
    [Display(Name = "Accepted")]
    Accepted
}
