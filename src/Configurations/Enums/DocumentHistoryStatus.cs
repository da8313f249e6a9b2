/*
 * Document history event kinds, 32 members with no Display labels despite the import, so each
 * reads as its member name; values run from Declined at 0 to Forword at 31.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.Configurations.Enums;

public enum DocumentHistoryStatus
{
    Declined,
    Sent,
    Expired,
    Viewed,
    Signed,
    Revision,
    Uploaded,
    Deleted,
    Edited,
    Completed,
    Shared,
    Delegated,
    Downloaded,
    Date,
    Text,
    Approved,
    Cancelled,
    Notified,
    CopyReceived ,
    Reminder,
    SettingsUpdate,
    AttachmentAdded,
    Finalized,
    Recovered,
    Duplicated,
    ReActivated,
    ManualCompleted,
    BulkSent,
    TemplateUsed,
    InProgress,
    Comment,
    // Spelled as DownloadDocument (Documents.SaveAsTemplateAuditAndDownload.cs) writes it.
    Forword
}
