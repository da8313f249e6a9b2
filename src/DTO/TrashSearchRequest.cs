using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO;

namespace e_signature_dotnet.src.DTO
{
    public class TrashSearchRequest
    {
        public string? FilterBy { get; set; }
        public string? Name { get; set; }
        public string? SortBy { get; set; }
        /// <summary>
        /// Nullable, so trash of every document type matches when it is unset.
        /// </summary>
        public DocumentType? Type { get; set; }
        /// <summary>
        /// Defaults to SortOrder.None when omitted.
        /// </summary>
        public SortOrder Order { get; set; } = SortOrder.None;
        /// <summary>
        /// Zero-based.
        /// </summary>
        public int PageNo { get; set; }
        /// <summary>
        /// Defaults to 10. PageNo 1 with this size covers items 10 through 19.
        /// </summary>
        public int PageSize { get; set; } = 10;
    }
}
