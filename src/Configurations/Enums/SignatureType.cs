/*
 * How a signature is given: as Text (0) or as an Image (1).
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum SignatureType
    {
        [Display(Name = "Text")]
        Text,

        [Display(Name = "Image")]
        Image  
    }
}
