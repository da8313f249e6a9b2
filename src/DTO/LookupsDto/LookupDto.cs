/*
 * A minimal id-and-name pair, with no validation on either member.
 */
namespace e_signature_dotnet.src.DTO.LookupsDto
{
    public class LookupDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
