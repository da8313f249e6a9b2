/*
 * Distinguishes a Document (value 0) from a Template (value 1) by implicit numbering.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum DocumentType
    {
        [Display(Name = "Document")]
        Document,

        [Display(Name = "Template")]
        Template
    }
}
