using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.Auth
{
    public class LoginDto
    {
        [Required]
        public string Email { get; set; }
        [Required]
        public string Password { get; set; }
        // Both empty asks for a code when e-mail OTP is on; both filled is the second step.
        public string OtpCode { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;
    }
}
