/*
 * Request bodies for custom-link operations: editing the text, resizing, dragging, adding, and
 * cloning a link by id. Position and size are sent as double values for left, top, width and
 * height. Adding a link also gives the file and page it goes on.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.CustomLinkDto
{
    public class CustomLinkRequest
    {
        [Required]
        public int Id { get; set; }
        [Required]
        public string Text { get; set; }
    }

    public class ResizeCustomLinkRequest
    {
        [Required]
        public int Id { get; set; }
        [Required]
        public double Width { get; set; }
        [Required]
        public double Height { get; set; }
        [Required]
        public double Left { get; set; }
        [Required]
        public double Top { get; set; }
    }

    public class DragCustomLinkRequest
    {
        [Required]
        public int Id { get; set; }
        [Required]
        public double Left { get; set; }
        [Required]
        public double Top { get; set; }
    }
    /// <summary>
    /// This request has no Id. FileId and PageNumber give the file and page the new link is placed
    /// on.
    /// </summary>
    public class AddCustomLinkRequest
    {
        [Required]
        public double Left { get; set; }
        [Required]
        public double Top { get; set; }
        [Required]
        public double Width { get; set; }
        [Required]
        public double Height { get; set; }
        [Required]
        public string Text { get; set; }
        [Required]
        public int FileId { get; set; }
        [Required]
        public int PageNumber { get; set; }
    }

    public class CloneCustomLinkRequest
    {
        [Required]
        public double Id { get; set; }
    }
}
