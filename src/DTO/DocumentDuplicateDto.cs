/*
 * Input model for duplicating an item: a Required Id plus a From kind that defaults to "template"
 * when omitted.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.DTO
{
    public class DocumentDuplicateDto
    {
        [Required]
        public int Id { get; set; }

        [Required]
        public string From { get; set; } = "template";
    }
}
