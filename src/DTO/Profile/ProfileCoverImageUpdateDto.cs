/*
 * Request body for a profile cover update: a required flag, a Color that defaults to an empty
 * string, and an optional CoverPhotoId.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.Profile
{
    public class ProfileCoverImageUpdateDto
    {
        [Required]
        public bool IsCoverPhoto { get; set; }
        public string Color { get; set; } = string.Empty;
        public int? CoverPhotoId { get; set; }
    }
}
