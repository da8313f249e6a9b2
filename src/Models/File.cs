namespace e_signature_dotnet.Models;

public class File
{
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public string? Title { get; set; }
    // Storage object path.
    public string? FileContent { get; set; }
    public string? SignedFileContent { get; set; }
    public int Size { get; set; }
    public int Index { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAd { get; set; }
    public Assignee? Assignee { get; set; }
    public Document? Document { get; set; }
    public ICollection<Overlay> Overlays { get; set; } = new List<Overlay>();
    public ICollection<FileLink> FileLinks { get; set; } = new List<FileLink>();
}
