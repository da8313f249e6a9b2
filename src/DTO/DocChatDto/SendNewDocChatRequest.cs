/*
 * Request body for a new document chat message sent to a list of recipient ids.
 */
using e_signature_dotnet.Configurations.Enums;
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.DocChatDto
{
    public class SendNewDocChatRequest
    {
        [Required]
        public string Text { get; set; }

        [Required]
        public int DocumentId { get; set; }

        [Required]
        public List<int> RecipientIds { get; set; }

        /// <summary>
        /// MessageType defaults to Group when the client leaves it out.
        /// </summary>
        public ChatTypeEnum MessageType { get; set; } = ChatTypeEnum.Group;

    }
}
