/*
 * Lifecycle states of a document, numbered by declaration order from Draft at 0 through
 * ManualCompleted at 9. No value is set explicitly, so inserting or reordering a member shifts the
 * number of every member after it.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum DocumentStatus
    {
        [Display(Name = "Draft")]
        Draft,

        [Display(Name = "Sent")]
        Sent,

        [Display(Name = "Viewed")]
        Viewed,

        [Display(Name = "RevisionRequest")]
        RevisionRequest,

        [Display(Name = "Completed")]
        Completed,

        [Display(Name = "Declined")]
        Declined,

        [Display(Name = "Expired")]
        Expired,

        [Display(Name = "Cancelled")]
        Cancelled,

        [Display(Name = "Voided")]
        Voided,

        [Display(Name = "Manual Completed")]
        ManualCompleted
    }
}
