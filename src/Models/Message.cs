using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class Message
{
    public int Id { get; set; }
    public int GroupId { get; set; }
    public Group Group { get; set; }
    // A message comes from a user or from an assignee.
    public int? UserId { get; set; }
    public User? User { get; set; }
    public int? AssigneeId { get; set; }
    public Assignee? Assignee { get; set; }
    public string? TextMessage { get; set; }
    public string? NudgeMessage { get; set; }
    public MessageTypeEnum MessageType { get; set; }
    public bool IsRead { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
