/*
 * Paging, plus optional name, email, role and workspace filters for user management lists; Roles
 * and Workspaces are plain strings.
 */
namespace e_signature_dotnet.DTO;

public class ViewManagementUserDto : FilterDto
{
    public int PageNo { get; set; }
    public int PageSize { get; set; } = 10;
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? Roles { get; set; }
    public string? Workspaces { get; set; }
}
