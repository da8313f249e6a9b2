/*
 * Request body that sets the text of one overlay, identified by OverlayId.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.PublicDocumentDto
{
    public class DocumentTextUpdateDto
    {
        [Required]
        public int OverlayId { get; set; }
        [Required]
        public string Text { get; set; }
    }
}
