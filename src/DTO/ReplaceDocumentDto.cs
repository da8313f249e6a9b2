/*
 * Input model for swapping one document Id for another, with a DocType string; all three fields
 * are Required for model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.DTO
{
    public class ReplaceDocumentDto
    {
        [Required]
        public int CurrentDocumentId { get; set; }

        [Required]
        public int NewDocumentId { get; set; }

        [Required]
        public string DocType { get; set; } = null!;
    }
}
