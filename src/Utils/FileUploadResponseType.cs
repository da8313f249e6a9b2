/*
 * Upload result holding a status code (default 200), a message and a file path.
 */
namespace e_signature_dotnet.Utils
{
    public class FileUploadResponseType
    {
        public int StatusCode { get; set; } = 200;
        public string Message { get; set; } = string.Empty;
        public string FilePath { get; set; } = string.Empty;
    }
}
