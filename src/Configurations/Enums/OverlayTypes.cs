/*
 * Overlay kinds, each labelled with its own member name; IsSignature is 0 and therefore the
 * default for an unset field.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.Configurations.Enums;

public enum OverlayTypes
{
    [Display(Name = "IsSignature")]
    IsSignature,
    [Display(Name = "IsText")]
    IsText,
    [Display(Name = "IsDate")]
    IsDate,
    [Display(Name = "IsChecked")]
    IsChecked,
    [Display(Name = "IsComment")]
    IsComment
}
