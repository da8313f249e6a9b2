namespace e_signature_dotnet.Models;

public class DocChatParticipant
{
    public int Id { get; set; }
    public int DocChatId { get; set; }
    public int? DocumentId { get; set; }
    public int? AssigneeId { get; set; }
    public Assignee? Assignee { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
