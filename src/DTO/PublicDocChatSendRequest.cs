/*
 * Chat message text, sender email, document and group for a send. Required makes a null or empty
 * Text or Email fail model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO;

public class PublicDocChatSendRequest
{
    [Required]
    public string Text { get; set; }
    
    [Required]
    public string Email { get; set; }

    [Required]
    public int DocumentId { get; set; }

    [Required] 
    public int GroupId { get; set; }
}
