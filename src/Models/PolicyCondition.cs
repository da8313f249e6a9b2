/*
 * Ties a user to a policy version string, with a timestamp.
 */
namespace e_signature_dotnet.Models;

public class PolicyCondition
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string? PolicyVersion { get; set; }
    public DateTime Timestamp { get; set; }
}
