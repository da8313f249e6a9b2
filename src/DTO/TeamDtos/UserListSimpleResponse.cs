namespace e_signature_dotnet.DTO.TeamDtos;

/// <summary>
/// A user row for lists, with the whole name as one Name string.
/// </summary>
public class UserListSimpleResponse
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Designation { get; set; }
    public bool Is2FaEnabled { get; set; }
}
