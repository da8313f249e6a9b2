using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;

namespace e_signature_dotnet.Models;

public class Document
{
    public int Id { get; set; }
    public string? Title { get; set; }
    public DocumentStatus Status { get; set; }
    public DocumentType Type { get; set; }
    public DocumentType Origin { get; set; }
    public DateTime Date { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? UpdatedAd { get; set; }
    public int WorkspaceId { get; set; }
    public Workspace Workspace { get; set; }
    public int? CreatorId { get; set; }
    public User? Creator { get; set; }
    public int? InitiatorId { get; set; }
    public User? Initiator { get; set; }
    // The sender; User is mapped on SenderId.
    public int? SenderId { get; set; }
    public User? User { get; set; }
    public int? UpdatedById { get; set; }
    public User? UpdatedBy { get; set; }
    public int? DeletedById { get; set; }
    public User? DeletedBy { get; set; }
    public DateTime DeletionDateTime { get; set; }
    public string? DeletionReason { get; set; }
    public bool IsDeleted { get; set; }
    public bool IsShared { get; set; }
    public string? EmailSubject { get; set; }
    public string? EmailMessage { get; set; }
    public string? CustomLink { get; set; }
    public string? AttachmentLink { get; set; }
    public string? AttachmentVideo { get; set; }
    public string? AttachmentRecordedVideo { get; set; }
    public DateTime? AttachmentVideoExpirationDate { get; set; }
    public string? RecordingName { get; set; }
    public string? MannualUploadedFile { get; set; }
    public string? MergerdFiles { get; set; }
    public string? InitiatedCopy { get; set; }
    public string? Certificate { get; set; }
    public string? ReferenceNummber { get; set; }
    public FileAuthorizationType? Authorization { get; set; }
    public SendingOptions SendingOption { get; set; }
    public ToWhome whome { get; set; }
    public Guid? Slug { get; set; } = Guid.NewGuid();
    public DateTime? DeclinedDateTime { get; set; }
    public DateTime? RevisionDateTime { get; set; }
    public int? RequestTypeId { get; set; }
    public RequestType? RequestType { get; set; }
    public DocumentSetting? DocumentSetting { get; set; }
    public Group? Group { get; set; }
    public ICollection<Assignee> Assignees { get; set; } = new List<Assignee>();
    public ICollection<File> Files { get; set; } = new List<File>();
    public ICollection<Attachment> Attachments { get; set; } = new List<Attachment>();
    public ICollection<Activity> Activities { get; set; } = new List<Activity>();
    public ICollection<DocumentHistory> documentHistories { get; set; } = new List<DocumentHistory>();
}
