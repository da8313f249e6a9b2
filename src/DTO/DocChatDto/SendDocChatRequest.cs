/*
 * Request body for a chat message: its text, the document id and the chat id, all required.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.DocChatDto
{
    public class SendDocChatRequest
    {
        [Required]
        public string Text { get; set; }

        [Required]
        public int DocumentId { get; set; }

        [Required]
        public int ChatId { get; set; }
    }

}
