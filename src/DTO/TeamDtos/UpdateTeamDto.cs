/*
 * Input for editing a team member. It has the same fields as creation, but RoleId is an int and
 * WorkspacesIDs has no default, so it is null when omitted.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.TeamDtos;

public class UpdateTeamDto {

    [Required]
    public string Email {get;set;}

    [Required]
    public List<int> WorkspacesIDs {get;set;}

    [Required]
    public int RoleId {get;set;}

    [Required]
    public string FirstName {get;set;}

    [Required]
    public string LastName {get;set;}
}
