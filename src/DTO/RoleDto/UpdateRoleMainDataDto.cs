/*
 * Carries a role's new name and an optional list of permission-name ids.
 */
namespace e_signature_dotnet.src.DTO.RoleDto;

public class UpdateRoleMainDataDto
{
    public string Name { get; set; }
    public List<int>? PermissionNameId { get; set; }
}
