/*
 * A named request type with a RequestMode, linked to workspaces through RequestTypeWorkspace rows.
 */
using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class RequestType
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public RequestMode Type { get; set; }
    // Soft delete.
    public bool IsRemoved { get; set; }
    /// <summary>
    /// Defaults to the UTC time at which the object is constructed.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public ICollection<RequestTypeWorkspace> RequestTypeWorkspaces { get; set; } = new List<RequestTypeWorkspace>();
}
