namespace e_signature_dotnet.src.DTO.DashboardDto;

public class UpdateCardIndexingDto
{
    public int id { get; set; }
    public int index { get; set; }
}
