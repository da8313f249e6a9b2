using e_signature_dotnet.src.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class Activity
{
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public ActivityType Type { get; set; }
    public int? PerformBy { get; set; }
    // Assignee id, 0 when none.
    public int AssignTo { get; set; }
    public string? IpAddress { get; set; }
    public int? SignatureId { get; set; }
    public string? Date { get; set; }
    public string? TextInput { get; set; }
    public bool CheckBox { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime Timestamp { get; set; }
}
