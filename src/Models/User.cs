/*
 * An account record. It holds identity and contact data, status, the link to its owner account,
 * its active organization and two role links. It also holds cover and profile looks, two-factor
 * and timeout settings, one-time codes, and navigation to billing, organizations, owned roles and
 * workspaces. Status, CreatedAt and UpdatedAd get defaults at construction.
 */
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Models;

namespace e_signature_dotnet.Models;

public class User
{
    public int Id { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    /// <summary>
    /// ForgetPassword.GetReset writes a BCrypt hash here, not the plain password.
    /// </summary>
    public string? Password { get; set; }
    public string? PhoneNumber { get; set; }
    public string? CountryCode { get; set; }
    public UserLoginTypeEnum AccountType { get; set; }
    public string? JobTitle { get; set; }
    // New users are Pending until they verify their e-mail or accept their invitation.
    public UserStatus Status { get; set; } = UserStatus.Pending;
    public SubscriptionStatus? SubscriptionStatus { get; set; }
    public InvitationStatusEnum InvitationStatus { get; set; }
    // Account owner; null for the owner itself.
    public int? ParentId { get; set; }
    /// <summary>
    /// Selects the organization whose name, logo and timezone apply to this user: the reset mail
    /// uses its name and logo, and the midnight session reset uses its timezone.
    /// </summary>
    public int? ActiveOrganizationId { get; set; }
    /// <summary>
    /// These are two separate links: UserRoleId points to a UserRole, while RoleId points to a Role
    /// that carries Permission rows.
    /// </summary>
    public int? UserRoleId { get; set; }
    public UserRole? UserRole { get; set; }
    public int? RoleId { get; set; }
    public Role? Role { get; set; }
    public int? GroupId { get; set; }
    public int? CoverImageId { get; set; }
    public CoverImage? CoverImage { get; set; }
    public string? CustomCoverColor { get; set; }
    public string? ImageProfile { get; set; }
    public bool Is2FaEnabled { get; set; }
    public bool IsTwoFactorEnabled { get; set; }
    public bool IsAdmin2FaConfigured { get; set; }
    public bool IsEmailAuth { get; set; }
    public bool IsPhoneAuth { get; set; }
    public bool IsActive { get; set; }
    public bool IsAcceptedPolicyConditions { get; set; }
    public string? AuthenticatorKey { get; set; }
    public AuthenticatorTypeEnum AuthenticatorType { get; set; }
    public string? OtpCode { get; set; }
    public long? OtpGeneratedTimestamp { get; set; }
    public string? TempToken { get; set; }
    /// <summary>
    /// The midnight session service only looks at users whose value here is non-null, and moves it
    /// to that local midnight's UTC date.
    /// </summary>
    public DateTime? LastSessionResetDate { get; set; }
    public DateTime? LastMfaVerifiedAt { get; set; }
    public DateTime? LastAccessAt { get; set; }
    public TimeoutTypeEnum MfaTimeoutType { get; set; }
    /// <summary>
    /// Hour and minute parts are kept as strings, separately for the MFA timeout and the logout
    /// timeout.
    /// </summary>
    public string? MfaTimeoutHour { get; set; }
    public string? MfaTimeoutMinutes { get; set; }
    public LogoutTimeoutTypeEnum LogoutTimeoutType { get; set; }
    public string? LogoutTimeoutHour { get; set; }
    public string? LogoutTimeoutMinute { get; set; }
    public string? WorkSpaceCreationCode { get; set; }
    /// <summary>
    /// A field with the same name also exists on Workspace.
    /// </summary>
    public string? workspaceDeletionOtp { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAd { get; set; } = DateTime.UtcNow;

    public BillingInfo? Billing { get; set; }
    public ICollection<Organization> Organizations { get; set; } = new List<Organization>();
    // Roles this user owns (Role.UserId); the user's own role is Role.
    public ICollection<Role> Roles { get; set; } = new List<Role>();
    public ICollection<UserWorkspace> UserWorkspaces { get; set; } = new List<UserWorkspace>();
}
