/*
 * Request body pairing a required reason string with the id of the document to reactivate.
 */
using Microsoft.AspNetCore.Components.Forms;
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.Documents
{
    public class DocumentReActivateReasonDto
    {
        [Required]
        public string Reason { get; set; }
        [Required]
        public int DocId { get; set; }
    }
}
