namespace e_signature_dotnet.src.DTO.WorkSpaces;

public class UpdateWorkspaces
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string? Email { get; set; } = "";
    public string? Otp { get; set; } = "";
}
