/*
 * Links one role id to one access id.
 */
namespace e_signature_dotnet.src.DTO.RoleDto;

public class GetRolePermission
{
    public int RoleId { get; set; }
    // The PermissionName id.
    public int AccessId { get; set; }
}
