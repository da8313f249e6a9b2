/*
 * Declares a paged payment query filtered by user name, email, package type and optional start and
 * end dates, returning an untyped object.
 */
using e_signature_dotnet.src.DTO.PlanDto;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Services.PaymentServices
{
    public interface IPaymentServices
    {
        Task<object> GetPaymentAsync(int pageNo, int pageSize, string userName, string email, string packageType, DateTime? startDate, DateTime? endDate);
    }
}
