namespace e_signature_dotnet.src.DTO.RoleDto;

// Only the declared result type of the role list; the list itself is an anonymous page object.
public class GetRoleDto
{
}
