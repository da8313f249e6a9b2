namespace e_signature_dotnet.src.DTO.DashboardDto;

public class ViewDashboardStatsDto
{
    public Dictionary<string, int> documentCounts { get; set; } = new();
    public List<RecentDocumentsDashboardDto> RecentDocuments { get; set; } = new();
    public List<RecentActivitiesDashboardDto> RecentActivities { get; set; } = new();
    public List<ViewCardsIndexingsDto> ViewCards { get; set; } = new();
}

public class ViewCardsIndexingsDto
{
    public int Id { get; set; }
    public int OrganizationId { get; set; }
    public string? CardName { get; set; }
    public int Index { get; set; }
    public int count { get; set; }
    public int PreviousCount { get; set; }
}

public class RecentDocumentsDashboardDto
{
    public int Id { get; set; }
    public string? Title { get; set; }
}

public class RecentActivitiesDashboardDto
{
    public int Id { get; set; }
    public string? type { get; set; }
    public string? time { get; set; }
    public string? Name { get; set; }
    public DateTime CreatedAt { get; set; }
}
