/*
 * Name and email of a recipient, both optional and carrying no validation attributes.
 */
namespace e_signature_dotnet.DTO;

public class NewRecipientDto
{
    public string? Name { get; set; }
    public string? Email { get; set; }
}
