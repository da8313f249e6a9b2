/*
 * A stored signature image owned by either a user or an assignee; both ids are nullable, and the
 * row has an IsDeleted flag.
 */
namespace e_signature_dotnet.Models;

public class Signature
{
    public int Id { get; set; }
    public int? UserId { get; set; }
    public User? User { get; set; }
    public int? AssigneeId { get; set; }
    // Storage object path.
    public string? Image { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
