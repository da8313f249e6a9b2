/*
 * Names a user by Email and a role by text, within one organization and workspace.
 */
namespace e_signature_dotnet.src.DTO.RoleDto;

public class AssignRole
{
    public int organizationId { get; set; }
    public int workspaceId { get; set; }
    public string Email { get; set; }
    public string role { get; set; }
}
