/*
 * Request body that sets the checked state of one overlay, identified by OverlayId.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.PublicDocumentDto
{
    public class DocumentCheckboxUpdateDto
    {
        [Required]
        public int OverlayId { get; set; }
        [Required]
        public bool IsChecked { get; set; }
    }
}
