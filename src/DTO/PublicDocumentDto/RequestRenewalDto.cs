/*
 * Request body for a renewal request: the document, assignee and user ids plus a reason.
 */
namespace e_signature_dotnet.DTO.PublicDocumentDto
{
    public class RequestRenewalDto
    {
        public int DocumentId { get; set; } 
        public int AssigneeId { get; set; } 
        public int UserId { get; set; } 
        public string Reason { get; set; }
    }
}
