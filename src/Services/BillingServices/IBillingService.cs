/*
 * Billing operations wrapped in ResponseType; only ChoosePlan takes a user id and a cancellation
 * token, the rest take no user at all, and BillingHistory pages by number and size.
 */
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Services.BillingServices;
using e_signature_dotnet.src.DTO.BillingsDto;

public interface IBillingService
{
     Task<ResponseType> GetBillings();
     Task<ResponseType> ChoosePlan(SubscribePlanDto subscribePlanDto,int userId, CancellationToken cancellationToken);
     Task<ResponseType> BillingHistory(int pageNo,int pageSize);
     Task<ResponseType> ActiveBilling();
     Task<ResponseType> Removecard();
}
