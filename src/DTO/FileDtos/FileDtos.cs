/*
 * Request bodies for a document's files: uploading several at once, replacing one, moving one to a
 * new index, and a manual finalize upload with an optional reason.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.DTO.FileDtos
{
    public class AddfileDto
    {
        [Required]
        public List<IFormFile> FileContents { get; set; }
        [Required]
        public int DocumentId { get; set; }
    }

    public class ReplaceFileDto
    {
        [Required]
        public IFormFile FileContent { get; set; }
        [Required]
        public int FileId { get; set; }
        [Required]
        public int DocumentId { get; set; }
    }

    public class UpdateFileIndexingDto
    {
        /// <summary>
        /// Index is the new position for FileId, and no range is set on it here.
        /// </summary>
        public int FileId { get; set; }
        public int Index { get; set; }
    }

    /// <summary>
    /// The PDF signed outside the app, which completes the document by hand.
    /// </summary>
    public class MannuaFinalizeDto
    {
        [Required]
        public int Id { get; set; }
        [Required]
        public IFormFile File { get; set; }
        public string? Reason { get; set; }
    }
}
