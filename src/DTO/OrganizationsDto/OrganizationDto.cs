/*
 * Organization name, phone and postal address, all as non-nullable strings with no validation
 * attributes.
 */
namespace e_signature_dotnet.src.DTO.OrganizationsDTO
{
    public class OrganizationDto
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string OrganizationZipCode { get; set; }
        public string Country { get; set; }
    }
}
