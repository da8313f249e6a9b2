namespace e_signature_dotnet.src.DTO.AdminDashboardDtos
{
    public class ViewAdminDashboardStats
    {
        public int ActiveUsers { get; set; }
        public int BlockedUsers { get; set; }
        public int ExpiredUsers { get; set; }
        public int RenewedUsers { get; set; }
        public List<ViewAdminRevenueStats> revenueStats { get; set; }
        public List<ViewAdminCountryStats> countryStats { get; set; }
        public List<ViewAdminSubscriberStats> subscriberStats { get; set; }
    }

    public class ViewAdminRevenueStats
    {
        public int Year { get; set; }
        public string Month { get; set; }
        public decimal ActualRevenue { get; set; }
        public decimal ExpectedRevenue { get; set; }
    }

    public class ViewAdminCountryStats
    {
        public string Country { get; set; }
        public int UserCount { get; set; }
    }

    public class ViewAdminSubscriberStats
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int OrganizationsCount { get; set; }
        public int WorkspacesCount { get; set; }
        public int DocumentsCount { get; set; }
        public int TemplatesCount { get; set; }
    }
}
