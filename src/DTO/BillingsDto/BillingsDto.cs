using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.src.DTO.BillingsDto
{
    public class SubscribePlanDto
    {
        public int PlanId { get; set; }
        public string? CardNumber { get; set; }
        // "MM/yy"
        public string? ExpirationDate { get; set; }
        public string? Cvv { get; set; }
        public string? CardHolderName { get; set; }
        public string? StripeCustomerId { get; set; }
        public string? StripePaymentId { get; set; }
        public string? Country { get; set; }
        public string? State { get; set; }
        public string? City { get; set; }
        public string? Address1 { get; set; }
        public string? Address2 { get; set; }
    }

    public class ViewAllPackagesDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public PlanType Type { get; set; }
        public decimal Price { get; set; }
    }

    public class PaymentSuccessfullDto
    {
        public long TransactionId { get; set; }
        public string PaymentType { get; set; }
        public string RecipientName { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
        public string AmountPaid { get; set; }
        public string planType { get; set; }
        public string PlanName { get; set; }
    }

    public class ActiveBillingDto
    {
        public string PlanName { get; set; }
        public string Amount { get; set; }
        public string duration { get; set; }
        public string cardType { get; set; }
        public string ExpirationDate { get; set; }
        public string NextPayableAmount { get; set; }
        public int LastFourDigits { get; set; }
        public string CardHolderName { get; set; }
        public string CardExpiry { get; set; }
    }

    public class ViewAllBillingHistoryDto
    {
        public int Id { get; set; }
        public string TransactionId { get; set; }
        public string PaymentType { get; set; }
        public string SubscriptionPlan { get; set; }
        public string Date { get; set; }
        public string Amount { get; set; }
        public string Status { get; set; }
        public string ReceipientName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }
}
