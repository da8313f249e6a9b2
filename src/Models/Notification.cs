using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class Notification
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int WorkspaceId { get; set; }
    public Workspace Workspace { get; set; }
    public int? DocumentId { get; set; }
    public Document? Document { get; set; }
    public string? Title { get; set; }
    public string? Message { get; set; }
    public NotificationType Type { get; set; }
    public bool IsRead { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
