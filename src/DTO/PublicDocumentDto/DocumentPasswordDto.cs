/*
 * Request body for unlocking a public document with a password. The email, assignee id, password
 * and DToken are all required.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.PublicDocumentDto
{
    public class DocumentPasswordDto
    {
        [Required]
        public string Email { get; set; }
        [Required]
        public int AssigneeId { get; set; }
        [DisplayName("password")]
        [Required]
        public string Password { get; set; }
        [Required]
        public string DToken { get; set; }
    }
}
