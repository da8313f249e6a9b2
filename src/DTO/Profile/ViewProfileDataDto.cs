/*
 * The profile view returned for a user. It holds personal data, cover styling, two-factor and
 * timeout settings, and a nested list of the user's organizations, each with its workspaces.
 */
namespace e_signature_dotnet.DTO.Profile
{
    public class ViewProfileDataDto
    {
        public int Id { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? PhoneNumber { get; set; }
        public string? CountryCode { get; set; }
        public string? Email { get; set; }
        public string? ProfileImage { get; set; }
        public string? Status { get; set; }
        public string? CoverPhotoType { get; set; }
        public string? CoverPhoto { get; set; }
        public string? CoverColor { get; set; }
        /// <summary>
        /// Starts empty rather than null, and each organization in turn holds its own workspace
        /// list, which also starts empty.
        /// </summary>
        public List<ViewProfileOrganizationDto> OrganizationsData { get; set; } = new();
        public bool IsAdmin { get; set; }
        /// <summary>
        /// Is2FaEnabled and IsTwoFactorEnabled are separate members, so one can differ from the
        /// other.
        /// </summary>
        public bool Is2FaEnabled { get; set; }
        public bool IsAdmin2FaConfigured { get; set; }
        public bool IsTwoFactorEnabled { get; set; }
        public bool IsMfaDue { get; set; }
        /// <summary>
        /// Timeout values are strings here, whereas ConfigureMfaSessionRequest and
        /// ConfigureLogoutSessionRequest carry theirs as ints.
        /// </summary>
        public string? MfaTimeoutType { get; set; }
        public string? MfaTimeoutHour { get; set; }
        public string? MfaTimeoutMinutes { get; set; }
        public string? LogoutTimeoutType { get; set; }
        public string? LogoutTimeoutHour { get; set; }
        public string? LogoutTimeoutMinute { get; set; }
    }

    public class ViewProfileOrganizationDto
    {
        public int organizationId { get; set; }
        public string? Name { get; set; }
        public string? Logo { get; set; }
        public List<ViewProfileWorkspacesDto> Workspaces { get; set; } = new();
    }

    public class ViewProfileWorkspacesDto
    {
        public int workspaceId { get; set; }
        public string? name { get; set; }
    }
}
