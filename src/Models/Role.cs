namespace e_signature_dotnet.Models;

public class Role
{
    public int Id { get; set; }
    public string? Name { get; set; }
    // Owner of the role (account owner or admin who made it).
    public int UserId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAd { get; set; }
    public ICollection<Permission> Permissions { get; set; } = new List<Permission>();
}
