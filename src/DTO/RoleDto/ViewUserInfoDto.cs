/*
 * A user record for display, with role and permissions, the active organization, workspace and
 * plan, and subscription and trial figures. ViewRoleDto nests a permission list in which each
 * entry names a service by AppServiceId and ServiceName. ActivePlanDto carries the plan's price
 * and PlanType.
 */
using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.src.DTO.RoleDto
{
    // The signed-in user as "me" returns it.
    public class ViewUserInfoDto
    {
        public int UserId { get; set; }
        public string? Email { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Phone { get; set; }
        public bool IsEmailAuth { get; set; }
        public bool IsPhoneAuth { get; set; }
        public DateTime CreatedAt { get; set; }
        public string? KeyRole { get; set; }
        public string? CountryCode { get; set; }
        public string? ImageProfile { get; set; }
        public ViewRoleDto? userRole { get; set; }
        /// <summary>
        /// Both nullable, so either can be absent.
        /// </summary>
        public int? ActiveOrganizationId { get; set; }
        public int? ActiveWorkspaceId { get; set; }
        public ActivePlanDto? ActivePlan { get; set; }
        public string? ThemeColour { get; set; }
        public bool IsPackageSubscribed { get; set; }
        public DateTime UpdatedAd { get; set; }
        public string? SubscriptionStatus { get; set; }
        public string? AccountStatus { get; set; }
        public string? ActiveOrganizationLogo { get; set; }
        public string? ActiveOrganizationName { get; set; }
        public string? AccountType { get; set; }
        /// <summary>
        /// TrialEndDate and TrialremainingDays are plain values, so they read DateTime.MinValue and
        /// 0 when not set.
        /// </summary>
        public DateTime TrialEndDate { get; set; }
        public int TrialremainingDays { get; set; }
    }

    public class ViewRoleDto
    {
        public int Id { get; set; }
        public string? RoleName { get; set; }
        /// <summary>
        /// Starts empty, so a role without permissions lists none rather than null.
        /// </summary>
        public List<ViewPermissionDto> viewPermissionDtos { get; set; } = new();
    }

    public class ViewPermissionDto
    {
        public int Id { get; set; }
        public bool IsView { get; set; }
        public bool IsCreate { get; set; }
        public bool IsUpdate { get; set; }
        public bool IsDelete { get; set; }
        public int AppServiceId { get; set; }
        public string? ServiceName { get; set; }
    }

    public class ActivePlanDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// A PlanType enum here, while GetPlanDto carries Type as a string.
        /// </summary>
        public PlanType Type { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAd { get; set; }
    }
}
