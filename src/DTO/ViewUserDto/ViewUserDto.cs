using e_signature_dotnet.src.DTO.OrganizationsDTO;

namespace e_signature_dotnet.src.DTO.ViewUserDto
{
    public class ViewUserDto
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Status { get; set; }
        public string ProfileImage { get; set; }
        public string coverPhoto { get; set; }
        public string coverPhotoType { get; set; }
        public string coverColor { get; set; }
        public string CountryCode { get; set; }
        public List<OrganizationDto> Organizations { get; set; }
    }
}
