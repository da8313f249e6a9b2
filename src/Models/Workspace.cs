/*
 * A workspace inside one organization that holds documents and members. It has a status, an
 * IsDeleted flag and a deletion OTP field. CreatedAt and UpdatedAt default to the UTC construction
 * time.
 */
using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class Workspace
{
    public int Id { get; set; }
    public string? Title { get; set; }
    public string? Email { get; set; }
    public GeneralStatus Status { get; set; }
    public bool IsDeleted { get; set; }
    /// <summary>
    /// A field with the same name also exists on User.
    /// </summary>
    public string? workspaceDeletionOtp { get; set; }
    public int OrganizationId { get; set; }
    public Organization Organization { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public ICollection<Document> Documents { get; set; } = new List<Document>();
    public ICollection<UserWorkspace> UserWorkspaces { get; set; } = new List<UserWorkspace>();
    // Members, through UserWorkspace rows.
    public ICollection<User> Users { get; set; } = new List<User>();
}
