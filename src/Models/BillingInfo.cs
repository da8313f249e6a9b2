namespace e_signature_dotnet.Models;

public class BillingInfo
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string? CardHolderName { get; set; }
    public string? CardNumber { get; set; }
    public DateTime ExpirationDate { get; set; }
    public int Cvv { get; set; }
    public string? Address1 { get; set; }
    public string? Address2 { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? Country { get; set; }
}
