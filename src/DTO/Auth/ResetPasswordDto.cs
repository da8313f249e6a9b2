using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.DTO.Auth
{
    public class ForgotPasswordDto
    {
        [Required]
        public string Email { get; set; }
    }

    public class ResetPasswordDto
    {
        [Required]
        public string Password { get; set; }
        [Required]
        public string ConfirmPassword { get; set; }
    }
}
