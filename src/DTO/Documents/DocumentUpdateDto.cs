/*
 * Shapes the body that saves a prepared document or template in one request. Recipients, files
 * with their placed fields, and settings all nest inside DocumentUpdateDto, and TemplateUpdateDto
 * takes it whole and adds a Title. The nested lists and DocumentSetting start filled, so a body
 * that leaves them out binds to empty collections and default settings rather than null.
 * Recipients and fields carry a nullable id, so one list can mix entries that have an id with
 * entries that have none.
 */
using System.ComponentModel.DataAnnotations;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Configurations.Enums;

namespace e_signature_dotnet.src.DTO.Documents
{
    /// <summary>
    /// The whole prepared document: recipients, files with their fields, settings and message. The
    /// first entry of Assignees stands for the sender and is not stored as a recipient.
    /// </summary>
    public class DocumentUpdateDto
    {
        [Required]
        public int DocumentId { get; set; }
        public List<AssigneeUpdateDto> Assignees { get; set; } = new();
        public List<FileUpdateDto> Files { get; set; } = new();
        public DocumentSettingDto DocumentSetting { get; set; } = new();
        /// <summary>
        /// An IFormFile binds only from form data, so a body of this type travels as a multipart
        /// form rather than JSON.
        /// </summary>
        public IFormFile? AttachmentVideo { get; set; }
        public string? AttachmentLink { get; set; }
        public string? CustomLink { get; set; }
        public string? EmailMessage { get; set; }
        public string? EmailSubject { get; set; }
        public ToWhome whome { get; set; }
        public SendingOptions SendingOption { get; set; }
        public DocumentType Type { get; set; }
        /// <summary>
        /// Nullable here, so the document-level value can be absent, while each recipient's
        /// Authorization below is a plain enum and takes its default when left out.
        /// </summary>
        public FileAuthorizationType? Authorization { get; set; }
        /// <summary>
        /// "draft" puts the document back to Draft.
        /// </summary>
        public string? ActionType { get; set; }
    }

    public class AssigneeUpdateDto
    {
        /// <summary>
        /// Left null when the body gives the recipient no id. Indexing, by contrast, is a plain int
        /// and reads 0 when omitted.
        /// </summary>
        public int? id { get; set; }
        public FileAuthorizationType Authorization { get; set; }
        public string? Salutation { get; set; }
        public string? VerificationNumber { get; set; }
        public string? CountryCode { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
        public string? AttachmentText { get; set; }
        public int Indexing { get; set; }
        public string? FilePassword { get; set; }
        public SenderOrReciever SenderOrReciver { get; set; }
        public string? Title { get; set; }
        public string? Color { get; set; }
        /// <summary>
        /// Templates name their recipients by label ("Contact 1").
        /// </summary>
        public string? Label { get; set; }
    }

    public class FileUpdateDto
    {
        public int Id { get; set; }
        public string? Title { get; set; }
        public int Size { get; set; }
        /// <summary>
        /// Starts empty, so a file sent without fields binds to an empty list, not null.
        /// </summary>
        public List<OverlayUpdateDto> Overlays { get; set; } = new();
    }

    public class OverlayUpdateDto
    {
        public int? id { get; set; }
        public int PageNo { get; set; }
        public bool IsRequired { get; set; }
        public bool IsMultilines { get; set; }
        /// <summary>
        /// Nullable, unlike IsRequired and IsMultilines, so a field can leave its checked state
        /// unset rather than false.
        /// </summary>
        public bool? IsChecked { get; set; }
        public string? Email { get; set; }
        public string? Label { get; set; }
        public OverlayTypes OverlayType { get; set; }
        /// <summary>
        /// Position and size are doubles on the page given by PageNo; this type fixes no unit or
        /// origin for them.
        /// </summary>
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public string? TextDescription { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public DateTime? OverlayDate { get; set; }
    }

    /// <summary>
    /// DocumentSettingUpdateDto extends this with DocName and a download flag.
    /// </summary>
    public class DocumentSettingDto
    {
        public StatusNotificationMedium StatusNotificationMedium { get; set; }
        public ChatNotificationMedium ChatNotificationMedium { get; set; }
        public bool addAttachment { get; set; }
        public bool signatureDelegation { get; set; }
        public ExpiryDayInterval expireAfter { get; set; }
        public ReminderDayInterval ReminderInterval { get; set; }
        public ReminderMedium ReminderMedium { get; set; }
        public bool documentShare { get; set; }
        public bool downloadAttachment { get; set; }
        public bool downloadUnsignedDocument { get; set; }
    }

    public class TemplateUpdateDto : DocumentUpdateDto
    {
        public string? Title { get; set; }
    }
}
