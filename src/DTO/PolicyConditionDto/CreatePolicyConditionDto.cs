/*
 * Bodies to create, update and return a record linking a user id to a policy version. Updates add
 * the record's Id, and responses add a Timestamp.
 */
namespace e_signature_dotnet.src.DTO.PolicyConditionDto;

public class CreatePolicyConditionDto
{
    public int UserId { get; set; }
    public string PolicyVersion { get; set; }
}

public class UpdatePolicyConditionDto : CreatePolicyConditionDto
{
    public int Id { get; set; }
}

public class PolicyConditionResponseDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public DateTime Timestamp { get; set; }
    public string? PolicyVersion { get; set; }
}
