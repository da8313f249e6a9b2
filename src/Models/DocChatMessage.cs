namespace e_signature_dotnet.Models;

public class DocChatMessage
{
    public int Id { get; set; }
    public int DocChatId { get; set; }
    public int SenderId { get; set; }
    public string? MessageText { get; set; }
    // "assignee" or "user".
    public string? SentFrom { get; set; }
    public bool IsRead { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
