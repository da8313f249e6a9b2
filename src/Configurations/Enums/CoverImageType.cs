/*
 * Kinds of cover image fill: Gradient 0, Texture 1, Color 2. Reordering the members changes these
 * numbers.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum CoverImageType
    {
        [Display(Name = "Gradient")]
        Gradient,

        [Display(Name = "Texture")]
        Texture,

        [Display(Name = "Color")]
        Color
    }
}
