/*
 * Request body carrying an email and a nullable DocumentId, both marked Required.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.PublicDocumentDto
{
    public class PublicDocumentAssigneeSignatureDto
    {
        [Required]
        public string Email { get; set; }
        [Required]
        public int? DocumentId { get; set; }
    }
}
