namespace e_signature_dotnet.src.DTO.WorkSpaces;

public class GetByOrgId
{
    public int OrgId { get; set; }
    // name, email or member
    public string? FilterBy { get; set; }
    public string? Name { get; set; }
}
