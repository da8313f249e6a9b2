/*
 * Marks a comment as Query (1) or Reply (2), so 0 matches neither member.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum CommentTypeEnum {
        [Display(Name = "Query")]
        Query = 1,
        [Display(Name = "Reply")]
        Reply = 2,
    }
}
