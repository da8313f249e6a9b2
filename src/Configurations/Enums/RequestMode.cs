/*
 * What a request asks for: Revision (0), Decline (1) or Cancel (2).
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums
{
    public enum RequestMode
    {
        [Display(Name = "Revision")]
        Revision,

        [Display(Name = "Decline")]
        Decline,

        [Display(Name = "Cancel")]
        Cancel,
    }
}
