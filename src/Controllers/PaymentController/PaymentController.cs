/*
 * Serves an authenticated admin GET route that forwards paging and filter query values unchanged
 * to the injected payment service, answering 200 with its result or 500 with the exception
 * message.
 */
using System;
using System.Threading.Tasks;
using e_signature_dotnet.src.Services.PaymentServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;


namespace e_signature_dotnet.src.Controllers.PaymentController
{
    [Route("api/admin")]
    [ApiController]
    [Authorize]
    public class PaymentController : ControllerBase
    {
        public readonly IPaymentServices _paymentServices;

        public PaymentController(IPaymentServices paymentServices)
        {
            _paymentServices = paymentServices;
        }

        /// <summary>
        /// Omitted query values fall back to page 0, size 10 and null filters; this method checks
        /// none of them.
        /// </summary>
        [HttpGet("payments")]
        public async Task<object> GetPaymentAsync(int pageNo = 0, int pageSize = 10, string userName = null,
            string email = null, string packageType = null, DateTime? startDate = null, DateTime? endDate = null)
        {
            try
            {
                var results = await _paymentServices.GetPaymentAsync(pageNo, pageSize, userName, email, packageType, startDate, endDate);
                return Ok(results);
            }
            catch (System.Exception ex)
            {
                // Only the message text is sent back, without the stack trace.
                return StatusCode(500, ex.Message);
            }
        }
    }
}
