using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.DTO.BulkTemplateDto
{
    public class ProcessFileDto
    {
        [Required]
        public int TemplateId { get; set; }
        [Required]
        public IFormFile File { get; set; }
    }
}
