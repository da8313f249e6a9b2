using e_signature_dotnet.src.Configurations.Enums;

namespace e_signature_dotnet.src.Models;

public class DocumentHistory
{
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public string? Name { get; set; }
    public string? message { get; set; }
    public DocumentHistoryStatus status { get; set; }
    public string? reason { get; set; }
    public string? FilePath { get; set; }
    public DateTime CreatedAt { get; set; }
    public e_signature_dotnet.Models.Assignee? Assignee { get; set; }
}
