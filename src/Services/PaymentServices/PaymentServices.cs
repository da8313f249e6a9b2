/*
 * Builds a filtered, paged list of payments joined with their users and plan details, then adds
 * date and time strings in the caller's timezone and formats. Filters are added to one query,
 * which is counted for the paging values and then sorted, paged and loaded. Only the loaded page
 * is converted to local time, through the timezone helper. The result is an anonymous object that
 * holds the paging values and the rows.
 */
using System;
using Microsoft.EntityFrameworkCore;

using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.PaymentDto;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
namespace e_signature_dotnet.src.Services.PaymentServices
{
    public class PaymentServices : IPaymentServices
    {
        private readonly DatabaseContext _context;
        private readonly ITimezoneHelper _timezoneHelper;
        private readonly IJwtToken _jwtToken;

        public PaymentServices(
            DatabaseContext context,
            ITimezoneHelper timezoneHelper,
            IJwtToken jwtToken)
        {
            _context = context;
            _timezoneHelper = timezoneHelper;
            _jwtToken = jwtToken;
        }

        public async Task<object> GetPaymentAsync(
            int pageNo,
            int pageSize,
            string userName,
            string email,
            string packageType,
            DateTime? startDate,
            DateTime? endDate)
        {
            // pageNo counts from zero: for example, pageNo 2 with pageSize 10 skips 20 rows.
            var skip = pageNo * pageSize;

            // Payments without a user are dropped. Plan name and type are looked up by PlanId in
            // subqueries, so a payment with no matching plan gets null for both.
            var query = _context.Payments
                .Include(p => p.User)
                .Where(p => p.User != null)
                .Select(p => new ViewPaymentDto
                {
                    Id = p.Id,
                    UserName = p.User.FirstName + " " + p.User.LastName,
                    PhoneNumber = p.User.PhoneNumber,
                    Email = p.User.Email,
                    Date = p.CreatedAt,
                    Amount = p.Amount,
                    CreatedAt = p.CreatedAt,
                    Status = p.Status.ToString(),
                    TransactionId = p.TransactionId,
                    PackageType = _context.Plans
                        .Where(plan => plan.Id == p.PlanId)
                        .Select(plan => plan.Name)
                        .FirstOrDefault(),
                    PlanType = _context.Plans
                        .Where(plan => plan.Id == p.PlanId)
                        .Select(plan => plan.Type.ToString())
                        .FirstOrDefault()
                });

            if (!string.IsNullOrEmpty(userName))
            {
                // Name and email filters match any substring, ignoring case.
                query = query.Where(p => p.UserName.ToLower().Contains(userName.ToLower()));
            }

            if (!string.IsNullOrEmpty(email))
            {
                query = query.Where(p => p.Email.ToLower().Contains(email.ToLower()));
            }

            if (!string.IsNullOrEmpty(packageType))
            {
                packageType = packageType.ToLower();
                // Unlike the name and email filters, the package filter needs the whole name to
                // match, ignoring case.
                query = query.Where(p => p.PackageType.ToLower() == packageType);
            }

            if (startDate.HasValue)
            {
                // Only calendar dates are compared, so each bound takes in its whole day.
                query = query.Where(p => p.CreatedAt.Date >= startDate.Value.Date);
            }

            if (endDate.HasValue)
            {
                query = query.Where(p => p.CreatedAt.Date <= endDate.Value.Date);
            }

            // The count runs before Skip and Take, so totals cover every row that matches the
            // filters.
            var totalCount = await query.CountAsync();

            // Example: with 25 matches, pageNo 1 and pageSize 10, skip is 10 and 25 > 20, so
            // nextPage is true, and totalPages is the ceiling of 2.5, which is 3.
            var nextPage = totalCount > (skip + pageSize);
            var previousPage = pageNo > 0;
            var currentPage = pageNo;
            var totalRecords = totalCount;
            var totalPages = (int)Math.Ceiling((double)totalRecords / pageSize);

            // Newest first. Date is filled from CreatedAt, so this is also creation order.
            var payments = await query
                .OrderByDescending(p => p.Date)
                .Skip(skip)
                .Take(pageSize)
                .ToListAsync();

            // These defaults are used when the helper returns null.
            var userTimezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
            var userDateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
            var userTimeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

            var paginatedResponse = payments.Select(p =>
            {
                // Date and CreatedAt hold the same value, so the two sets of formatted strings
                // match. The date format goes through ConvertToDotNetDateFormat, but the time
                // format is used as given.
                var dateUtc = _timezoneHelper.ConvertToLocalTime(p.Date, userTimezone);
                var createdAtUtc = _timezoneHelper.ConvertToLocalTime(p.CreatedAt, userTimezone);

                return new
                {
                    p.Id,
                    p.UserName,
                    p.PhoneNumber,
                    p.Email,
                    p.Date,
                    p.Amount,
                    p.CreatedAt,
                    p.Status,
                    p.TransactionId,
                    p.PackageType,
                    p.PlanType,
                    DateUserTimezone = dateUtc.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                    DateUserDateFormat = dateUtc.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                    DateUserTimeFormat = dateUtc.ToString(userTimeFormat),
                    CreatedAtUserTimezone = createdAtUtc.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat) + " " + userTimeFormat),
                    CreatedAtUserDateFormat = createdAtUtc.ToString(_timezoneHelper.ConvertToDotNetDateFormat(userDateFormat)),
                    CreatedAtUserTimeFormat = createdAtUtc.ToString(userTimeFormat)
                };
            }).ToList();


            return new
            {
                nextPage,
                currentPage,
                previousPage,
                totalRecords,
                totalPages,
                paginatedResponse
            };
        }
    }
}
