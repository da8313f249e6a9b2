using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class DocChat
{
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public string? Title { get; set; }
    public ChatTypeEnum ChatType { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public ICollection<DocChatMessage> DocChatMessages { get; set; } = new List<DocChatMessage>();
    public ICollection<DocChatParticipant> DocChatParticipants { get; set; } = new List<DocChatParticipant>();
}
