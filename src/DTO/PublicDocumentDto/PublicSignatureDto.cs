/*
 * Plain pair of a signature id and its image string.
 */
namespace e_signature_dotnet.DTO.PublicDocumentDto
{
    public class PublicSignatureDto
    {
        public int Id { get; set; }
        public string Image { get; set; }
    }
}
