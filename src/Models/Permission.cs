/*
 * Grants one role, by RoleId, view, create, update and delete rights on one named permission, with
 * one flag per action.
 */
using e_signature_dotnet.src.Models;

namespace e_signature_dotnet.Models;

public class Permission
{
    public int Id { get; set; }
    public int RoleId { get; set; }
    public int PermissionNameId { get; set; }
    public PermissionName PermissionName { get; set; }
    public bool IsView { get; set; }
    public bool IsCreate { get; set; }
    public bool IsUpdate { get; set; }
    public bool IsDelete { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAd { get; set; }
}
