/*
 * Data access for billing: plans, payments, stored billing details and the users they belong to.
 * Plan and billing-info lookups return IQueryable, so callers can still filter or page before the
 * query runs; most user lookups take a nullable id.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Models;

namespace e_signature_dotnet.src.Repositories.BillingRepositories;

public interface IBillingRepository
{
    Task<IQueryable<Plan>> GetAllPlansAsync();
    /// <summary>
    /// Returns a query, not a single plan, so the caller picks the element and must handle an empty
    /// result.
    /// </summary>
    Task<IQueryable<Plan>> GetPlanByIdAsync(int planId);

    Task<bool> AddPaymentAsync(Payment payment);
    Task<bool> UpsertBillingInfoAsync(BillingInfo billingInfo,bool isUpdate);

    Task<long> GenerateUniqueTransactionIdAsync();

    Task<User> GetUsersAsync(int userId);
    Task<IQueryable<BillingInfo>> GetBillingInfoAsync(int? userId);
    Task<Payment> GetLatestPaymentAsync(int? userId);

    Task<IQueryable<Payment>> BillingHistory(int? userId);

    Task<User> GetUserWithBillingAsync(int? userId);
     Task<bool> RemoveBillingInfoAsync(int? userId);
}
