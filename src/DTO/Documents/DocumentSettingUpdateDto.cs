using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.src.DTO.Documents
{
    public class DocumentSettingUpdateDto : DocumentSettingDto
    {
        /// <summary>
        /// A non-empty name also renames the document.
        /// </summary>
        public string? DocName { get; set; }
        public bool downloadIntiatedDocument { get; set; }
    }
}
