/*
 * Assignee states with Display labels; declaration order is not a workflow, since Draft is 2 and
 * Sent is 0, so numeric comparisons say nothing about progress.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.Configurations.Enums;

public enum AssigneeStatus
{
    [Display(Name = "Sent")]
    Sent,
    [Display(Name = "Viewed")]
    Viewed,
    [Display(Name = "Draft")]
    Draft,
    [Display(Name = "Signed")]
    Signed,
    [Display(Name = "Declined")]
    Declined,
    [Display(Name = "Notified")]
    Notified,
    [Display(Name = "Copy Sent")]
    CopySent,
    [Display(Name = "Pending")]
    Pending

}
