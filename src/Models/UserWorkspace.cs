/*
 * Membership row linking a user to a workspace, with an IsSelected flag.
 */
namespace e_signature_dotnet.Models;

public class UserWorkspace
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public User User { get; set; }
    public int WorkspaceId { get; set; }
    public Workspace Workspace { get; set; }
    public bool IsSelected { get; set; }
}
