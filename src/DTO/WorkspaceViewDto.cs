/*
 * Paging and name filter for workspace views; page size defaults to 10.
 */
namespace e_signature_dotnet.DTO;

public class WorkspaceViewDto : FilterDto
{
    public int PageNo { get; set; }
    public int PageSize { get; set; } = 10;
    public string? Name { get; set; }
}
