/*
 * Request body identifying a public chat by document id and email, both required.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.PublicChatDto
{
    public class GetChatDto
    {
        [Required]
        public int DocumentId { get; set; }
        [Required]
        public string Email { get; set; } = string.Empty;
    }
}
