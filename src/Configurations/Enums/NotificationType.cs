/*
 * Enumerates the kinds of notification events: mostly document lifecycle events, plus comment and
 * chat events. Each member carries a readable label through the Display attribute.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums;

public enum NotificationType
{
    [Display(Name = "Document Completed")]
    DocumentCompleted = 0,
    [Display(Name = "Document Cancelled")]
    DocumentCancelled = 1,
    [Display(Name = "Document Expired")]
    DocumentExpired = 2,
    [Display(Name = "Document Viewed")]
    DocumentViewed = 3,
    [Display(Name = "Document Declined")]
    DocumentDeclined = 4,
    [Display(Name = "Document Finalized")]
    DocumentFinalized = 5,
    [Display(Name = "Document Sent")]
    DocumentSent = 6,
    [Display(Name = "Document Assigned")]
    DocumentAssigned = 7,
    [Display(Name = "Document Renewal Request")]
    DocumentRenewalRequest = 8,
    [Display(Name = "Document Sent for Revision")]
    DocumentSentForRevision = 9,
    [Display(Name = "Comment Added")]
    CommentAdded = 10,
    [Display(Name = "Document Initiated")]
    DocumentInitiated = 11,
    /// <summary>
    /// The explicit numbers pin each member's integer, so reordering the members does not change
    /// their values; ChatMessage takes 12.
    /// </summary>
    [Display(Name = "Chat Message")]
    ChatMessage = 12

}
