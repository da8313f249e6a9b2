/*
 * Request for a public document: a required DToken, a document id, and an optional Email validated
 * as an email address.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.PublicDocumentDto
{
    public class PublicDocumentGetDto
    {
        [Required]
        public string DToken { get; set; }
        public int DocumentId { get; set; }
        [EmailAddress]
        public string? Email { get; set; }
    }
}
