/*
 * A plan with a name, price and PlanType; payments refer to it by PlanId.
 */
using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class Plan
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public decimal Price { get; set; }
    public PlanType Type { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAd { get; set; }
}
