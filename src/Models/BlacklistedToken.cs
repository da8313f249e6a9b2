namespace e_signature_dotnet.src.Models;

public class BlacklistedToken
{
    public int Id { get; set; }
    // The whole JWT.
    public string? TokenId { get; set; }
    public string? UserId { get; set; }
    public DateTime BlacklistDate { get; set; }
}
