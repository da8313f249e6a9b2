/*
 * Request body for a public document status change. All four fields are required.
 */
using e_signature_dotnet.Configurations.Enums;
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.PublicDocumentDto
{
    public class DocumentStatusUpdateDto
    {
        [Required]
        public DocumentUpdateStatus Status { get; set; }
        /// <summary>
        /// The display names reason, message and email label these fields in validation messages.
        /// </summary>
        [Display(Name = "reason")]
        [Required]
        public string RequestTypeId { get; set; }
        [Display(Name = "message")]
        [Required]
        public string Message { get; set; }
        [Display(Name = "email")]
        [Required]
        public string Email { get; set; }
    }
}
