/*
 * Tells one-to-one chats from group chats: Individual is 0, Group is 1.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum ChatTypeEnum {
        [Display(Name = "Individual")]
        Individual,
        [Display(Name = "Group")]
        Group
    }
}
