/*
 * One payment row for display, combining the payer's name, phone and email with amount, status,
 * plan and package labels and a long transaction id.
 */
namespace e_signature_dotnet.src.DTO.PaymentDto
{
    public class ViewPaymentDto
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public DateTime CreatedAt { get; set; }
        public string Status { get; set; }
        public long TransactionId { get; set; }
        public string PackageType { get; set; }
        public string PlanType { get; set; }
    }
}
