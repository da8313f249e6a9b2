/*
 * Request body carrying a single required Email string for the resend-email flow.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.Auth
{
    public class ResendEmailDto
    {
        [Required]
        public string Email { get; set; }
    }
}
