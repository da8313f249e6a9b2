/*
 * A named permission area that Permission rows point to, with an IsAdmin flag.
 */
namespace e_signature_dotnet.src.Models;

public class PermissionName
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public bool IsAdmin { get; set; }
}
