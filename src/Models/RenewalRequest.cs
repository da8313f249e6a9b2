/*
 * A renewal request on a document, made by a user for an assignee, with a reason and a message.
 */
namespace e_signature_dotnet.Models;

public class RenewalRequest
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public int DocumentId { get; set; }
    public Document Document { get; set; }
    public int AssigneeId { get; set; }
    public string? Reason { get; set; }
    public string? Message { get; set; }
    public DateTime CreatedAt { get; set; }
}
