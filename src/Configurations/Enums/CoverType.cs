/*
 * Chooses whether a cover is an Image (0) or a plain Color (1).
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum CoverType
    {
        [Display(Name = "Image")]
        Image,

        [Display(Name = "Color")]
        Color
    }
}
