namespace e_signature_dotnet.src.Models;

public class Attachment
{
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public string? Name { get; set; }
    public string? FilePath { get; set; }
    public string? FileType { get; set; }
}
