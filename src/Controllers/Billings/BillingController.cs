/*
 * Exposes billing operations to callers in the "User" or "User Staff" roles, each action
 * forwarding to the billing service and using the service's StatusCode as the HTTP status with the
 * result as body. Only choosing a plan passes the caller's identity, read from the "Uid" claim,
 * together with the request's cancellation token; the other actions send no user id.
 */
using e_signature_dotnet.src.DTO.BillingsDto;
using e_signature_dotnet.src.Services.BillingServices;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Controllers.Billings
{
    [Authorize(Roles = "User,User Staff")]
    [ApiController]
    [Route("api/billing")]
    public class BillingController : ControllerBase
    {
        private readonly IBillingService _billingService;

        public BillingController(IBillingService billingService)
        {
            _billingService = billingService;
        }

        [HttpGet]
        public async Task<object> GetBillings()
        {
            var result = await _billingService.GetBillings();
            return StatusCode(result.StatusCode, result);
        }

        [HttpPost("choose-plan")]
        public async Task<object> ChoosePlan(SubscribePlanDto subscribePlanDto, CancellationToken cancellationToken)
        {
            var claim = this.HttpContext.User.FindFirst("Uid");
            // int.Parse throws on a non-numeric claim value, before the service is reached.
            var uid = int.Parse(claim.Value);
            // The cancellation token is handed on so the service can observe a client abort during
            // subscription.
            var serviceResult = await _billingService.ChoosePlan(subscribePlanDto, uid, cancellationToken);
            return StatusCode(serviceResult.StatusCode, serviceResult);
        }

        [HttpGet("histories")]
        public async Task<object> BillingHistory(int pageNo = 0, int pageSize = 10)
        {
            var result = await _billingService.BillingHistory(pageNo, pageSize);
            return StatusCode(result.StatusCode, result);
        }

        [HttpGet("active")]
        public async Task<object> ActiveBilling()
        {
            var result = await _billingService.ActiveBilling();
            return StatusCode(result.StatusCode, result);
        }

        [HttpDelete("remove-card")]
        public async Task<object> Removecard()
        {
            // Takes no parameters; which card is removed is decided inside the service.
            var result = await _billingService.Removecard();
            return StatusCode(result.StatusCode, result);
        }
    }
}
