using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;

namespace e_signature_dotnet.src.DTO.ViewDtos
{
    /// <summary>
    /// One document as the sender's views return it, with its files and fields.
    /// </summary>
    public class DocumentViewDto
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        /// <summary>
        /// Slug is a nullable Guid, so a document without one carries null.
        /// </summary>
        public Guid? Slug { get; set; }
        public DocumentType Type { get; set; }
        public DocumentStatus Status { get; set; }
        public FileAuthorizationType? Authorization { get; set; }
        public DateTime Date { get; set; }
        public string? AttachmentVideo { get; set; }
        public string? AttachmentRecordedVideo { get; set; }
        public string? RecordingName { get; set; }
        public DateTime? AttachmentVideoExpirationDate { get; set; }
        public string? AttachmentLink { get; set; }
        public string? EmailSubject { get; set; }
        public string? EmailMessage { get; set; }
        public bool IsDeleted { get; set; }
        public string? CustomLink { get; set; }
        public string? ReferenceNummber { get; set; }
        public string? Certificate { get; set; }
        public string? MergedFiles { get; set; }
        public string? MannualUploadedFile { get; set; }
        public bool IsShared { get; set; }
        public ToWhome whome { get; set; }
        public SendingOptions SendingOption { get; set; }
        public int? SenderId { get; set; }
        public int? RequestTypeId { get; set; }
        public RequestType? RequestType { get; set; }
        /// <summary>
        /// RevisionDateTime and DeclinedDateTime are nullable and stay null until set.
        /// </summary>
        public DateTime? RevisionDateTime { get; set; }
        public DateTime? DeclinedDateTime { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAd { get; set; }
        public User? User { get; set; }
        public Group? Group { get; set; }
        public DocumentSetting? DocumentSetting { get; set; }
        public ICollection<Assignee>? Assignees { get; set; }
        public ICollection<Attachment>? Attachments { get; set; }
        public ICollection<DocumentHistory>? documentHistories { get; set; }
        /// <summary>
        /// Files is a list of FileViewDto. The other collections hold types not declared here.
        /// </summary>
        public List<FileViewDto>? Files { get; set; }
    }

    public class FileViewDto
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public int Size { get; set; }
        public string? FileContent { get; set; }
        /// <summary>
        /// Nullable, so a file may carry FileContent with no SignedFileContent.
        /// </summary>
        public string? SignedFileContent { get; set; }
        public int Index { get; set; }
        public int DocumentId { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        /// <summary>
        /// FileLinks holds FileLink, not the FileLinksPublicViewDto used in the public view.
        /// </summary>
        public ICollection<FileLink>? FileLinks { get; set; }
        public List<ViewOverlayDto>? Overlays { get; set; }
    }

    /// <summary>
    /// Includes IpAddress, Label, SignatureId and UserId, which PublicViewOverlaysDto does not
    /// include.
    /// </summary>
    public class ViewOverlayDto
    {
        public int Id { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public bool IsRequired { get; set; }
        public bool IsMultilines { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public int PageNo { get; set; }
        public OverlayTypes OverlayType { get; set; }
        public string? TextDescription { get; set; }
        public bool? IsChecked { get; set; }
        public DateTime? OverlayDate { get; set; }
        public string? OverlayText { get; set; }
        public string? IpAddress { get; set; }
        public string? Email { get; set; }
        public string? Label { get; set; }
        /// <summary>
        /// SignatureId and Signature are separate, so the id can be set while Signature is null.
        /// </summary>
        public int? SignatureId { get; set; }
        public ViewSignatureDto? Signature { get; set; }
        public int? AssigneeId { get; set; }
        public int? UserId { get; set; }
        public int FileId { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAd { get; set; }
    }

    public class ViewSignatureDto
    {
        public int Id { get; set; }
        public string? Image { get; set; }
        public int? UserId { get; set; }
        public User? User { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// A workspace title with its organization's name and logo.
    /// </summary>
    public class DocumentWorkspaceDto
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public string? OrganizationName { get; set; }
        public string? OrganizationLogo { get; set; }
    }
}
