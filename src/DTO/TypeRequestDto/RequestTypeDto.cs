using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.src.DTO.TypeRequestDto;

public class RequestTypeDto
{
    public string Name { get; set; }
    public RequestMode Type { get; set; }
    /// <summary>
    /// Starts empty, so an omitted list binds as empty, not null.
    /// </summary>
    public List<int> WorkSpaceIds { get; set; } = new();
}
