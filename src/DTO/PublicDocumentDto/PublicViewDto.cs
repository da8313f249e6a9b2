/*
 * The document as shown to one recipient. PublicViewDto holds the document's own fields and
 * carries the recipient, attachments, files, sender, settings and workspace. Each file carries its
 * content, link areas and placed fields, and each field can carry a signature shaped as
 * PublicSignatureDto. Expiry figures and messages sit beside the video fields at the top level.
 * Most nested parts are nullable, so any of them can be left out of the response.
 */
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO.PublicDocumentDto;
using e_signature_dotnet.src.Configurations.Enums;

namespace e_signature_dotnet.src.DTO.PublicDocumentDto
{
    /// <summary>
    /// What a signer sees of a document: storage paths are replaced by signed URLs.
    /// </summary>
    public class PublicViewDto
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public DocumentStatus Status { get; set; }
        public DocumentType Type { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
        public string? AttachmentLink { get; set; }
        public string? AttachmentVideo { get; set; }
        public string? AttachmentRecordedVideo { get; set; }
        public string? RecordingName { get; set; }
        /// <summary>
        /// The expiration date is nullable, but IsVideoExpired and the remaining-days count below
        /// are plain values, so they read false and 0 when unset.
        /// </summary>
        public DateTime? AttachmentVideoExpirationDate { get; set; }
        public string? CustomLink { get; set; }
        public string? EmailMessage { get; set; }
        public string? EmailSubject { get; set; }
        public SendingOptions SendingOption { get; set; }
        public ToWhome whome { get; set; }
        public int? SenderId { get; set; }
        public int WorkspaceId { get; set; }
        /// <summary>
        /// A single recipient, not a list.
        /// </summary>
        public PublicAssigneeViewDto? Assignee { get; set; }
        public List<PublicDocumentAttachmentDto>? Attachments { get; set; }
        public List<PublicViewFilesDto>? Files { get; set; }
        public PublicSenderDto? Sender { get; set; }
        public PublicDocumentSetting? Settings { get; set; }
        public PublicViewWorkspaceDto? Workspace { get; set; }
        /// <summary>
        /// A plain int, so it is 0 when not filled in; unlike the nullable date above, it cannot
        /// show absence.
        /// </summary>
        public int RemainingDaysUntilExpiration { get; set; }
        public bool IsVideoExpired { get; set; }
        public string? ExpirationWarning { get; set; }
        public string? ExpirationMessage { get; set; }
    }

    public class PublicAssigneeViewDto
    {
        public int Id { get; set; }
        public string? Email { get; set; }
        public FileAuthorizationType? Authorization { get; set; }
        /// <summary>
        /// Only whether a password is needed travels here; unlike FilePassword on
        /// AssigneeUpdateDto, the password itself has no member.
        /// </summary>
        public bool IsPasswordRequired { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
    }

    public class PublicDocumentAttachmentDto
    {
        public int Id { get; set; }
        public string? FilePath { get; set; }
        public string? Name { get; set; }
        public int DocumentId { get; set; }
    }

    public class PublicViewFilesDto
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public int Index { get; set; }
        public int Size { get; set; }
        /// <summary>
        /// The file's content as a string. FileLinks and Overlays are nullable and may be absent
        /// for a file.
        /// </summary>
        public string? FileContent { get; set; }
        public List<FileLinksPublicViewDto>? FileLinks { get; set; }
        public List<PublicViewOverlaysDto>? Overlays { get; set; }
    }

    /// <summary>
    /// A link area on a page, given by Left, Top, Width and Height rather than the PositionX and
    /// PositionY naming that fields use.
    /// </summary>
    public class FileLinksPublicViewDto
    {
        public int Id { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public string? Label { get; set; }
        public int Index { get; set; }
        public string? Link { get; set; }
        public int FileId { get; set; }
        public int PageNo { get; set; }
    }

    public class PublicViewOverlaysDto
    {
        public int Id { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public bool IsRequired { get; set; }
        public bool IsMultilines { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public int PageNo { get; set; }
        /// <summary>
        /// The field type travels as text here, while OverlayUpdateDto and OverlayDto hold it as
        /// the OverlayTypes enum.
        /// </summary>
        public string? OverlayType { get; set; }
        public string? OverlayText { get; set; }
        public string? TextDescription { get; set; }
        public bool? IsChecked { get; set; }
        public DateTime? OverlayDate { get; set; }
        public string? Email { get; set; }
        public int FileId { get; set; }
        /// <summary>
        /// Nullable, so a field may name no recipient id; Email is kept beside it.
        /// </summary>
        public int? AssigneeId { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAd { get; set; }
        public PublicViewSignatureDto? Signature { get; set; }
    }

    /// <summary>
    /// Adds no members, so a field's signature has exactly the shape of PublicSignatureDto.
    /// </summary>
    public class PublicViewSignatureDto : PublicSignatureDto
    {
    }

    /// <summary>
    /// FullName is one string, whereas the recipient view keeps FirstName and LastName apart.
    /// </summary>
    public class PublicSenderDto
    {
        public int Id { get; set; }
        public string? Email { get; set; }
        public string? FullName { get; set; }
        public string? ImageUrl { get; set; }
    }

    /// <summary>
    /// Settings as returned, with the same switches as DocumentSettingDto plus
    /// DownloadInitiatedDocument, Id, DocumentId and timestamps. Names here differ in case from the
    /// request side.
    /// </summary>
    public class PublicDocumentSetting
    {
        public int Id { get; set; }
        public ExpiryDayInterval expireAfter { get; set; }
        public ReminderDayInterval ReminderInterval { get; set; }
        public ReminderMedium ReminderMedium { get; set; }
        public StatusNotificationMedium StatusNotificationMedium { get; set; }
        public ChatNotificationMedium ChatNotificationMedium { get; set; }
        public bool DocumentShare { get; set; }
        public bool SignatureDelegation { get; set; }
        public bool DownloadUnsignedDocument { get; set; }
        public bool DownloadAttachment { get; set; }
        public bool DownloadInitiatedDocument { get; set; }
        public bool AddAttachment { get; set; }
        public int DocumentId { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Nullable here, unlike the UpdatedAd of a field view.
        /// </summary>
        public DateTime? UpdatedAd { get; set; }
    }

    public class PublicViewWorkspaceDto
    {
        public int WorkSpaceId { get; set; }
        public string? WorkSpaceName { get; set; }
        public string? OrganizationTitle { get; set; }
        public string? OrganizationLogo { get; set; }
    }
}
