/*
 * Request body for signing one overlay: a required OverlayId plus an optional uploaded
 * SignatureImage, an optional SignatureId and an email.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.PublicDocumentDto
{
    public class DocumentSignUpdateDto
    {
        [Required]
        public int OverlayId { get; set; }
        public IFormFile? SignatureImage { get; set; }
        public int? SignatureId { get; set; }
        public string Email { get; set; }
    }
}
