using System.ComponentModel.DataAnnotations;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Configurations.Enums;

namespace e_signature_dotnet.DTO.Auth
{
    public class RegisterDto
    {
        [Required]
        public string FirstName { get; set; }
        [Required]
        public string LastName { get; set; }
        public string? PhoneNumber { get; set; }
        public string? CountryCode { get; set; }
        [Required]
        [EmailAddress]
        public string Email { get; set; }
        public UserLoginTypeEnum AccountType { get; set; }
        public string? JobTitle { get; set; }
        [Required]
        public string Password { get; set; }
        public bool? IsFreeTrial { get; set; }
        public SubscriptionStatus? SubscriptionStatus { get; set; }
        public bool? OrganizationDetail { get; set; }
        public string? OrganizationName { get; set; }
        public string? OrganizationAddress { get; set; }
        public string? OrganizationCity { get; set; }
        public string? OrganizationCountry { get; set; }
        public string? OrganizationCountryCode { get; set; }
        public string? OrganizationPhoneNumber { get; set; }
        public string? OrganizationState { get; set; }
        public string? OrganizationIndustry { get; set; }
        public string? OrganizationIndustryType { get; set; }
        public string? OrganizationNumberOfEmployees { get; set; }
        public string? OrganizationZipCode { get; set; }
        public string? organizationExpectedUsers { get; set; }
        public IFormFile? Logo { get; set; }
    }
}
