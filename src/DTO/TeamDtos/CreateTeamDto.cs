/*
 * Input for adding a team member: email, role, first and last name, and the workspace ids to
 * grant, each marked Required for model validation.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.TeamDtos;

public class CreateTeamDto {

    /// <summary>
    /// DisplayName supplies the field name used in the default validation message.
    /// </summary>
    [Required]
    [DisplayName("email")]
    public string Email {get;set;}

    /// <summary>
    /// RoleId is a string here, while UpdateTeamDto takes it as an int.
    /// </summary>
    [Required (ErrorMessage="The role is required while creating a team.")]
    [DisplayName("role")]
    public string RoleId {get;set;}

    [Required]
    public string FirstName {get;set;}

    [Required]
    public string LastName {get;set;}

    /// <summary>
    /// Starts as an empty list, so the property is not null unless a caller sets it so.
    /// </summary>
    [Required (ErrorMessage="The workspaces are required while create a team.")]
    [DisplayName("workspaces")]
    public List<int> WorkspacesIDs {get;set;} = new();
}
