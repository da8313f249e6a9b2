/*
 * Roles a recipient can take on a file, numbered by declaration order: Sign 0, Approve 1,
 * ReceiveCopy 2, GetNotified 3, ReceiveInitiatedCopy 4.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum FileAuthorizationType
    {
        [Display(Name = "Sign")]
        Sign,

        [Display(Name = "Approve")]
        Approve,

        [Display(Name = "ReceiveCopy")]
        ReceiveCopy,

        [Display(Name = "GetNotified")]
        GetNotified,

        [Display(Name = "ReceiveInitiatedCopy")]
        ReceiveInitiatedCopy,
    }
}
