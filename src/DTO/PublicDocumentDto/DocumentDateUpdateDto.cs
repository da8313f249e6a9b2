/*
 * Request body that sets the date value of one overlay, identified by OverlayId.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.PublicDocumentDto
{
    public class DocumentDateUpdateDto
    {
        [Required]
        public int OverlayId { get; set; }
        [Required]
        public DateTime? Date { get; set; }
    }
}
