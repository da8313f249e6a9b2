/*
 * User account states, each labelled with its member name; Active is 0, so an unset status reads
 * as Active.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace e_signature_dotnet.src.Configurations.Enums;

public enum UserStatus
{
    [Display(Name = "Active")]
    Active,

    [Display(Name = "Blocked")]
    Blocked,

    [Display(Name = "Pending")]
    Pending,

    [Display(Name = "Suspended")]
    Suspended,

    [Display(Name = "Expired")]
    Expired
}
