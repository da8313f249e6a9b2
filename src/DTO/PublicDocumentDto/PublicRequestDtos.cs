using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.DTO.PublicDocumentDto
{
    /// <summary>
    /// A new saved signature of the signer, as a base64 image.
    /// </summary>
    public class UploadPublicSignatureDto
    {
        [Required]
        public string Email { get; set; }
        [Required]
        public int DocumentId { get; set; }
        [Required]
        public string Signature { get; set; }
    }

    public class RemovePublicSignatureDto
    {
        [Required]
        public string Email { get; set; }
        [Required]
        public int DocumentId { get; set; }
        [Required]
        public List<int> SignatureIds { get; set; }
    }

    public class DocumentShareDto
    {
        /// <summary>
        /// The signer who shares.
        /// </summary>
        [Required]
        public string Email { get; set; }
        [Required]
        public List<string> ShareWith { get; set; }
    }

    public class DelegationDocumentDto
    {
        /// <summary>
        /// The signer who hands the document on.
        /// </summary>
        [Required]
        public string Email { get; set; }
        [Required]
        [EmailAddress]
        public string DelegateEmail { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Reason { get; set; }
    }

    public class AddDocumentAttachmentDto
    {
        [Required]
        public string Email { get; set; }
        [Required]
        public IFormFile Attachment { get; set; }
        public string? Name { get; set; }
    }

    /// <summary>
    /// A comment at a place on a page. A signer names itself by Email; the sender (signed in)
    /// names the recipient the comment is for by AssigneeId.
    /// </summary>
    public class DocumentPublicComment
    {
        [Required]
        public int DocumentId { get; set; }
        [Required]
        public int FileId { get; set; }
        public int PageNo { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        [Required]
        public string Comment { get; set; }
        public string? Email { get; set; }
        public int? AssigneeId { get; set; }
    }

    /// <summary>
    /// The thread at one place, between the sender (InitiatorId) and one recipient.
    /// </summary>
    public class DocumentGetPublicComment
    {
        [Required]
        public int DocumentId { get; set; }
        public int FileId { get; set; }
        public int PageNo { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public int AssigneeId { get; set; }
        public int InitiatorId { get; set; }
    }

    public class DocumentGetPublicCommentOverlay
    {
        [Required]
        public int DocumentId { get; set; }
        public List<int>? AssigneeIds { get; set; }
        public int? AssigneId { get; set; }
        public int InitiatorId { get; set; }
    }
}
