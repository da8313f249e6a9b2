/*
 * Join row that links one request type to one workspace.
 */
namespace e_signature_dotnet.Models;

public class RequestTypeWorkspace
{
    public int Id { get; set; }
    public int RequestTypeId { get; set; }
    public RequestType RequestType { get; set; }
    public int WorkspaceId { get; set; }
    public Workspace Workspace { get; set; }
}
