/*
 * One plan payment by a user: the amount, its status, the StartDate–EndDate period it covers, card
 * details, and the internal and Stripe transaction ids.
 */
using e_signature_dotnet.Configurations.Enums;

namespace e_signature_dotnet.Models;

public class Payment
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public User User { get; set; }
    public int PlanId { get; set; }
    public Plan Plan { get; set; }
    public decimal Amount { get; set; }
    public PaymentStatus Status { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CardLastFourDigits { get; set; }
    public string? CardType { get; set; }
    /// <summary>
    /// Ten-digit value from BillingRepository.GenerateUniqueTransactionIdAsync, unused by any
    /// payment at the time it was drawn.
    /// </summary>
    public long TransactionId { get; set; }
    public string? StripeCustomerId { get; set; }
    public string? StripeTransactionId { get; set; }
}
