/*
 * A role as listed by the filter view, with nullable name and date and one flag set for each
 * permission name.
 */
namespace e_signature_dotnet.src.DTO.RoleDto;

public class RoleFilterViewDto
{
    public int RoleId { get; set; }
    public string? RoleName { get; set; }
    public DateTime? CreatedAt { get; set; }
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public List<RoleFilterViewPermissionsDto> Permissions { get; set; } = new();
}

public class RoleFilterViewPermissionsDto
{
    public int Id { get; set; }
    public int PermissionNameId { get; set; }
    public string? PermissionName { get; set; }
    public bool IsView { get; set; }
    public bool IsCreate { get; set; }
    public bool IsUpdate { get; set; }
    public bool IsDelete { get; set; }
}
