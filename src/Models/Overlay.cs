/*
 * A field placed on one page of a file at a given position and size, belonging to an assignee or
 * an e-mail address. It holds what was entered there: text, a date, a check state, a comment or a
 * linked signature.
 */
using e_signature_dotnet.src.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class Overlay
{
    public int Id { get; set; }
    public int FileId { get; set; }
    public File? File { get; set; }
    /// <summary>
    /// Both AssigneeId and Email are nullable. When BulkTemplateRepo fills in recipients, it sets
    /// Email to the assignee's e-mail on every overlay of that assignee.
    /// </summary>
    public int? AssigneeId { get; set; }
    public Assignee? Assignee { get; set; }
    public int? userId { get; set; }
    public string? Email { get; set; }
    public string? Label { get; set; }
    public OverlayTypes OverlayType { get; set; }
    public int PageNo { get; set; }
    public double PositionX { get; set; }
    public double PositionY { get; set; }
    public double Height { get; set; }
    public double Width { get; set; }
    public bool? IsChecked { get; set; }
    public bool IsMultilines { get; set; }
    public bool IsRequired { get; set; }
    public DateTime? OverlayDate { get; set; }
    public string? OverlayText { get; set; }
    public string? TextDescription { get; set; }
    public string? Comment { get; set; }
    public string? IpAddress { get; set; }
    public int? SignatureId { get; set; }
    public Signature? Signature { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAd { get; set; }
}
