using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.src.DTO.TypeRequestDto;

public class ViewRequestTypeDto
{
    public int Id { get; set; }
    /// <summary>
    /// Nullable here, though Name is non-nullable on RequestTypeDto.
    /// </summary>
    public string? Name { get; set; }
    public RequestMode Type { get; set; }
    public List<ViewRequestTypeWorkspacesDto> Workspaces { get; set; } = new();
    public DateTime CreatedAt { get; set; }
    public bool IsRemoved { get; set; }
}

public class ViewRequestTypeWorkspacesDto
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
