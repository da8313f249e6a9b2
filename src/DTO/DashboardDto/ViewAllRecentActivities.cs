namespace e_signature_dotnet.src.DTO.DashboardDto;

public class ViewAllRecentActivities
{
    public int Id { get; set; }
    public string? Type { get; set; }
    public string? Activity { get; set; }
    public string? IpAddress { get; set; }
    public string? Date { get; set; }
    public string? Time { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class ViewAllRecentActivitiesByDate
{
    public string? Date { get; set; }
    public List<ViewAllRecentActivities> Data { get; set; } = new();
}
