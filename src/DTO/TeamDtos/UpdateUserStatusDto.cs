/*
 * Activates or deactivates a user by id; the nullable Id lets Required catch omission.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.TeamDtos;

public class UpdateUserStatusDto    
{
    [Required]
    public int? Id {get;set;} 
    [Required]
    public bool IsActive {get;set;}
}
