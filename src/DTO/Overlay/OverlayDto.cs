/*
 * One field placed on a file page: position, size, page number, type and optional text or checked
 * state. FileId ties it to its file.
 */
using e_signature_dotnet.src.Configurations.Enums;

namespace e_signature_dotnet.src.DTO.Overlay
{
    public class OverlayDto
    {
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public int PageNo { get; set; }
        public OverlayTypes OverlayType { get; set; }
        public string? TextDescription { get; set; }
        public bool? IsChecked { get; set; }
        public int FileId { get; set; }
    }
}
