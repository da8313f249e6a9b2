/*
 * Multipart upload body with the recorded video as an IFormFile, its name and an id, all required.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.Documents
{
    public class UploadRecordedVideoDto
    {
        [Required]
        public IFormFile RecordedVideo { get; set; }
        [Required]
        public string RecordingName { get; set; }
        [Required]
        public int Id { get; set; }
    }
}
