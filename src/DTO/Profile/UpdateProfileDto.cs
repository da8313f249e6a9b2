/*
 * Profile edit bodies: text fields with an optional password change, a required image upload, and
 * a required new password.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.Profile
{
    public class UpdateProfileDto
    {
        /// <summary>
        /// Every member is nullable, so a body can leave out any of them.
        /// </summary>
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? CountryCode { get; set; }
        public string? PhoneNumber { get; set; }
        // Current password; only with it are NewPassword and ConfirmPassword used.
        public string? Password { get; set; }
        public string? NewPassword { get; set; }
        public string? ConfirmPassword { get; set; }
    }

    public class UpdateImageProfileDto
    {
        [Required]
        public IFormFile ImageProfile { get; set; }
    }

    public class SetNewProfileDto
    {
        [Required]
        public string Password { get; set; }
    }
}
