/*
 * Input model carrying a single Required Timezone string; the null! initializer only silences
 * nullable warnings.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.DTO
{
    public class TimezoneSetDto
    {
        [Required]
        public string Timezone { get; set; } = null!;
    }
}
