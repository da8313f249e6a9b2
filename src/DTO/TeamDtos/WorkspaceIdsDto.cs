/*
 * Carries a single required workspace id.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.TeamDtos;

public class WorkspaceIdsDto
{
    [Required]
    public int WorkspceId {get;set;}
}
