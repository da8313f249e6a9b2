/*
 * Ways to send to recipients, labelled with their member names; OneByOne is 0, so an unset value
 * reads as OneByOne.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.Configurations.Enums;

public enum SendingOptions
{
    [Display(Name = "OneByOne")]
    OneByOne,
    [Display(Name = "Simultaneous")]
    Simultaneous,
    [Display(Name = "Custom")]
    Custom
}
