/*
 * Carries one document's id and its status, both as an enum and as a string.
 */
using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.src.SignalRChatHub.Payload
{
    public class DocStatusPayload
    {
        public int DocId { get; set; }
        public DocumentStatus Status { get; set; }
        public string StringStatus { get; set; }
    }
}
