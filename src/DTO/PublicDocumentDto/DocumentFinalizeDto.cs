/*
 * Request body for finalizing a public document, carrying only the required email.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace e_signature_dotnet.DTO.PublicDocumentDto
{
    public class DocumentFinalizeDto
    {
        [Required]
        public string Email { get; set; }
    }
}
