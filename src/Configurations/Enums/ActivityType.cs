/*
 * Lists the activity kinds, each with a Display label read through data-annotation reflection;
 * values run from 0 in declaration order, so Comment is 14, and inserting a member shifts every
 * later value.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.Configurations.Enums;

public enum ActivityType
{
    [Display(Name = "Uploaded")]
    Uploaded,
    [Display(Name = "Signed")]
    Signed,
    [Display(Name = "Shared")]
    Shared,
    [Display(Name = "Deleted")]
    Deleted,
    [Display(Name = "Created")]
    Created,
    [Display(Name = "Assigned")]
    Assigned,
    [Display(Name = "Edited")]
    Edited,
    [Display(Name = "Declined")]
    Declined,
    [Display(Name = "RevisionRequest")]
    RevisionRequest,
    /// <summary>
    /// From Date through Signature the members name field kinds rather than actions, so the list
    /// mixes both.
    /// </summary>
    [Display(Name = "Date")]
    Date,
    [Display(Name = "CheckBox")]
    CheckBox,
    [Display(Name = "InputText")]
    InputText,
    [Display(Name = "Signature")]
    Signature,
    [Display(Name ="Sent")]
    Sent,   
    [Display(Name ="Commented")]
    Comment
}
