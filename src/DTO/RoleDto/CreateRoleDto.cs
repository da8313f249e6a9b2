/*
 * Body for a new role: a required name and view, create, update and delete flags for each
 * permission name.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.DTO.RoleDto;

public class CreateRoleDto
{
    [Required]
    public string Name { get; set; }
    public List<CreateRolePermissionDto> Permissions { get; set; }
    /// <summary>
    /// Set to the UTC time at which each instance is built, unless the body supplies its own.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}

public class CreateRolePermissionDto
{
    public int PermissionNameId { get; set; }
    public bool IsView { get; set; }
    public bool IsCreate { get; set; }
    public bool IsUpdate { get; set; }
    public bool IsDelete { get; set; }
}
