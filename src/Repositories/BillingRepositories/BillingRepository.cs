/*
 * Serves billing data for one user at a time: plans, payments and billing info. Query methods
 * return IQueryable objects wrapped in completed tasks, so nothing runs until the caller
 * enumerates them, and callers can add filters first. Write methods save immediately and return
 * whether any row changed. GenerateUniqueTransactionIdAsync draws a fresh TransactionId for the
 * caller to set on a payment before adding it.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Repositories.BillingRepositories;

/// <summary>
/// Works on the request's DatabaseContext, so the writes join a transaction the caller opened on it.
/// </summary>
public class BillingRepository : IBillingRepository
{
    private readonly DatabaseContext _context;

    public BillingRepository(DatabaseContext context)
    {
        _context = context;
    }

    public Task<IQueryable<Plan>> GetAllPlansAsync()
    {
        // Ordering by Id gives callers a stable plan order.
        return Task.FromResult<IQueryable<Plan>>(_context.Plans.OrderBy(p => p.Id));
    }

    public Task<IQueryable<Plan>> GetPlanByIdAsync(int planId)
    {
        // Yields zero or one plan; the caller picks the row out.
        return Task.FromResult(_context.Plans.Where(p => p.Id == planId));
    }

    public async Task<bool> AddPaymentAsync(Payment payment)
    {
        // Any CreatedAt set by the caller is overwritten. GetLatestPaymentAsync and BillingHistory
        // both order by this value.
        payment.CreatedAt = DateTime.UtcNow;
        _context.Payments.Add(payment);
        return await _context.SaveChangesAsync() > 0;
    }

    public async Task<bool> UpsertBillingInfoAsync(BillingInfo billingInfo, bool isUpdate)
    {
        // The caller chooses the action: Update marks every property of an existing row as
        // modified, while Add inserts a new row.
        if (isUpdate)
            _context.billingInfos.Update(billingInfo);
        else
            _context.billingInfos.Add(billingInfo);
        return await _context.SaveChangesAsync() > 0;
    }

    // A ten-digit number that no payment carries yet.
    public async Task<long> GenerateUniqueTransactionIdAsync()
    {
        long id;
        do
        {
            // NextInt64's upper bound is exclusive, so ids run from 1,000,000,000 to
            // 9,999,999,999. If an id is already used by any payment, another is drawn.
            id = Random.Shared.NextInt64(1_000_000_000, 10_000_000_000);
        } while (await _context.Payments.AnyAsync(p => p.TransactionId == id));
        return id;
    }

    public async Task<User> GetUsersAsync(int userId)
    {
        // Null when no user has this id.
        return await _context.Users.FirstOrDefaultAsync(u => u.Id == userId);
    }

    public Task<IQueryable<BillingInfo>> GetBillingInfoAsync(int? userId)
    {
        return Task.FromResult(_context.billingInfos.Where(b => b.UserId == userId));
    }

    public async Task<Payment> GetLatestPaymentAsync(int? userId)
    {
        // Newest payment by CreatedAt, loaded with its plan, its user and that user's billing
        // info; null if the user has no payments.
        return await _context.Payments
            .Include(p => p.Plan)
            .Include(p => p.User).ThenInclude(u => u.Billing)
            .Where(p => p.UserId == userId)
            .OrderByDescending(p => p.CreatedAt)
            .FirstOrDefaultAsync();
    }

    public Task<IQueryable<Payment>> BillingHistory(int? userId)
    {
        return Task.FromResult<IQueryable<Payment>>(_context.Payments
            .Include(p => p.Plan)
            .Include(p => p.User)
            .Where(p => p.UserId == userId)
            .OrderByDescending(p => p.CreatedAt));
    }

    public async Task<User> GetUserWithBillingAsync(int? userId)
    {
        return await _context.Users.Include(u => u.Billing).FirstOrDefaultAsync(u => u.Id == userId);
    }

    public async Task<bool> RemoveBillingInfoAsync(int? userId)
    {
        var billingInfos = await _context.billingInfos.Where(b => b.UserId == userId).ToListAsync();
        // With nothing to delete, it returns false without saving.
        if (billingInfos.Count == 0)
            return false;
        _context.billingInfos.RemoveRange(billingInfos);
        return await _context.SaveChangesAsync() > 0;
    }
}
