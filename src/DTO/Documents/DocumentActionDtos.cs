/*
 * Request bodies for one-off actions on a document. Attachment and video arrive as uploaded form
 * files, and only the attachment names its document by DocumentId. The cancel, rename and chat
 * bodies each carry a single text, which only chat requires.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.DTO.Documents
{
    public class CreateAttachmentDto
    {
        [Required]
        public IFormFile Attachment { get; set; }
        public string? Name { get; set; }
        [Required]
        public int DocumentId { get; set; }
    }

    public class AddAttachmentVideoDto
    {
        [Required]
        public IFormFile AttachmentVideo { get; set; }
        /// <summary>
        /// The video's content type.
        /// </summary>
        public string? Type { get; set; }
    }

    public class CancelationDto
    {
        public string? Message { get; set; }
    }

    public class RenameDocument
    {
        public string? Name { get; set; }
    }

    public class DocumentChatSendDto
    {
        [Required]
        public string TextMessage { get; set; }
    }
}
