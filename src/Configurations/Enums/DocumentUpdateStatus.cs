/*
 * Holds only RevisionRequest (0) and Declined (1). DocumentStatus numbers these as 3 and 5.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums
{
    public enum DocumentUpdateStatus
    {
        [Display(Name = "RevisionRequest")]
        RevisionRequest,

        [Display(Name = "Declined")]
        Declined,
    }
}
