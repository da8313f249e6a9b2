namespace e_signature_dotnet.src.DTO.WorkSpaces;

public class AddWorkSpaceDto
{
    public string Title { get; set; }
    public string? Email { get; set; } = "";
    public string? Otp { get; set; } = "";
    public int OrganizationId { get; set; }
}
