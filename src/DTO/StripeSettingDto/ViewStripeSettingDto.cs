/*
 * Returns both Stripe keys as plain string properties.
 */
namespace e_signature_dotnet.src.DTO.StripeSettingDto
{
    public class ViewStripeSettingDto
    {
        public string StripePublicKey { get; set; }
        public string StripePrivateKey { get; set; }
    }
}
