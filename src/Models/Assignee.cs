using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class Assignee
{
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public string? Email { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Salutation { get; set; }
    public string? Title { get; set; }
    public string? Label { get; set; }
    public string? Color { get; set; }
    public string? countryCode { get; set; }
    public string? VerificationNumber { get; set; }
    public string? FilePassword { get; set; }
    public string? AttachmentText { get; set; }
    // Signing order.
    public int Indexing { get; set; }
    public AssigneeStatus? Status { get; set; }
    public FileAuthorizationType Authorization { get; set; }
    public SenderOrReciever SenderOrReciver { get; set; }
    public bool IsNotification { get; set; }
    public int? GroupId { get; set; }
    public User? User { get; set; }
    public ICollection<Overlay> Overlays { get; set; } = new List<Overlay>();
}
