namespace e_signature_dotnet.DTO.TeamDtos;

/// <summary>
/// An organization with its workspaces and the member count of each.
/// </summary>
public class OrgDllDataDto
{
    public int organizationId { get; set; }
    public string? Name { get; set; }
    public string? Logo { get; set; }
    public int OrgMembersCount { get; set; }
    public List<OrgDllWorkspaceDto> Workspaces { get; set; } = new();
}

public class OrgDllWorkspaceDto
{
    public int workspaceId { get; set; }
    public string? Name { get; set; }
    public int WorkspaceMembersCount { get; set; }
}
