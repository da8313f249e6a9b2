using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class CoverImage
{
    public int Id { get; set; }
    public string? Image { get; set; }
    public string? Color { get; set; }
    public CoverImageType ImageType { get; set; }
}
