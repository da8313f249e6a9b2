namespace e_signature_dotnet.src.DTO.WorkSpaces;

public class GetWorkspacebyOrgDto
{
    public int WorkspaceId { get; set; }
    public string? WorkspaceName { get; set; }
    public string? OrganizationLogo { get; set; }
    public string? WorkspaceEmail { get; set; }
    public bool Selected { get; set; }
    public List<workspacememberDto> User { get; set; } = new();
}

public class workspacememberDto
{
    public int id { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
}
