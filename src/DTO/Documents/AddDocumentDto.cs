using System.ComponentModel.DataAnnotations;
using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.src.DTO.Documents
{
    public class AddDocumentDto
    {
        [Required]
        public List<IFormFile> Files { get; set; }
        public DocumentType Type { get; set; }
        [Required]
        public int WorkSpaceId { get; set; }
    }
}
