/*
 * A user's Stripe public and private keys, with an update time.
 */
namespace e_signature_dotnet.Models;

public class Setting
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string? StripePublicKey { get; set; }
    public string? StripePrivateKey { get; set; }
    public DateTime? UpdatedAd { get; set; }
}
