namespace e_signature_dotnet.Models;

public class Group
{
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public Document Document { get; set; }
    public string? Title { get; set; }
    public bool Status { get; set; }
    public ICollection<Message> Messages { get; set; } = new List<Message>();
    public ICollection<Assignee> Assignees { get; set; } = new List<Assignee>();
}
