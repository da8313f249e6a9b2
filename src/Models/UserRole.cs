namespace e_signature_dotnet.src.Models;

/// <summary>
/// This is a separate table from Role, and a user can point to both through UserRoleId and RoleId.
/// </summary>
public class UserRole
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
