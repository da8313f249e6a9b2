/*
 * Staff roles with Display labels; three labels add spaces to the member name, the other two equal
 * it, and ProjectManager, at 0, is the default.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.src.Configurations.Enums;

public enum StaffRoles
{
    [Display(Name = "Project Manager")]
    ProjectManager,
    [Display(Name = "MarketingManagement")]
    MarketingManagement,
    [Display(Name = "Human Resources")]
    HumanResources,
    [Display(Name = "Accountant")]
    Accountant,
    [Display(Name = "Customer Service Representative")]
    CustomerServiceRepresentative
}
