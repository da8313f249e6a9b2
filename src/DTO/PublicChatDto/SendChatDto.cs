/*
 * Request body for sending a public chat message: the document id, the message text and an email,
 * all required.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.PublicChatDto
{
    public class SendChatDto
    {
        [Required]
        public int DocumentId { get; set; }
        [Required]
        public string TextMessage { get; set; }
        [Required]
        public string Email { get; set; } = string.Empty;
    }
}
