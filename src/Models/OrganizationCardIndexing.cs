/*
 * Holds the Index position of a named card within one organization.
 */
namespace e_signature_dotnet.Models;

public class OrganizationCardIndexing
{
    public int Id { get; set; }
    public int OrganizationId { get; set; }
    public string? CardName { get; set; }
    public int Index { get; set; }
}
