using e_signature_dotnet.src.Configurations.Enums;

namespace e_signature_dotnet.src.DTO.SubscriberDto
{
    public class SubscriberDto
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// PhoneNumber is the only optional field in this DTO.
        /// </summary>
        public string? PhoneNumber { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// Every field but Id is nullable. The Org fields match OrganizationDto's, with an Org prefix.
    /// </summary>
    public class UpdateSubscriberDto
    {
        public int Id { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? PhoneNumber { get; set; }
        public string? Email { get; set; }
        public string? CountryCode { get; set; }
        public string? OrgName { get; set; }
        public string? OrgPhoneNumber { get; set; }
        public string? OrgAddress { get; set; }
        public string? OrgCity { get; set; }
        public string? OrgState { get; set; }
        public string? OrgZipCode { get; set; }
        public string? OrgCountry { get; set; }
    }

    public class UpdateSubscriberStatusDto
    {
        public int UserId { get; set; }
        /// <summary>
        /// Status is a string here. ViewAllSubscriberDto also carries it as the UserStatus enum.
        /// </summary>
        public string Status { get; set; }
    }

    public class ViewAllSubscriberDto
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// stringEnum holds Status as the UserStatus enum and is null when not set.
        /// </summary>
        public UserStatus? stringEnum { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
