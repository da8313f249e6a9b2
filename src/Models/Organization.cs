namespace e_signature_dotnet.Models;

public class Organization
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Logo { get; set; }
    public string? ThemeColor { get; set; }
    public string? TimeZone { get; set; }
    public string? DateFormat { get; set; }
    public string? TimeFormat { get; set; }
    public string? Address { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? Country { get; set; }
    public string? CountryCode { get; set; }
    public string? OrganizationZipCode { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Industry { get; set; }
    public string? IndustryType { get; set; }
    public string? NumberOfEmployees { get; set; }
    public string? ExpectedNumberOfUsers { get; set; }
    public bool IsDeleted { get; set; }
    public int UserId { get; set; }
    public User User { get; set; }
    public ICollection<Workspace> Workspaces { get; set; } = new List<Workspace>();
}
