/*
 * Request bodies that fill one placed field of a document: a signature, a text, a checkbox state
 * or a date. Each names the field and its document by id.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.DTO.Documents
{
    /// <summary>
    /// Either SignatureId names a stored signature, or Signature carries a new image.
    /// </summary>
    public class UpsertOverlaySignature
    {
        [Required]
        public int OverlayId { get; set; }
        public int? SignatureId { get; set; }
        [Required]
        public int DocumentId { get; set; }
        public IFormFile? Signature { get; set; }
    }

    public class UpsertOverlayText
    {
        public int id { get; set; }
        public string? text { get; set; }
        public int DocumentId { get; set; }
    }

    public class UpsertOverlayIsChecked
    {
        public int id { get; set; }
        /// <summary>
        /// A plain bool, so an omitted value binds as false, that is, unchecked.
        /// </summary>
        public bool isChecked { get; set; }
        public int DocumentId { get; set; }
    }

    public class UpsertOverlayDate
    {
        public int id { get; set; }
        [Required]
        public string Date { get; set; }
        public int DocumentId { get; set; }
    }
}
