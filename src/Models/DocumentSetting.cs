using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class DocumentSetting
{
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public Document Document { get; set; }
    public bool AddAttachment { get; set; }
    public bool DocumentShare { get; set; }
    public bool DownloadAttachment { get; set; }
    public bool DownloadUnsignedDocument { get; set; }
    public bool SignatureDelegation { get; set; }
    public bool DownloadIntiatedDocument { get; set; }
    public ChatNotificationMedium ChatNotificationMedium { get; set; }
    public StatusNotificationMedium StatusNotificationMedium { get; set; }
    public ReminderMedium ReminderMedium { get; set; }
    public ReminderDayInterval ReminderInterval { get; set; }
    public ExpiryDayInterval expireAfter { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAd { get; set; }
}
