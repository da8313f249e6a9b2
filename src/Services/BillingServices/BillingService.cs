/*
 * Serves billing for the signed-in user's account: it lists plans, subscribes to a plan with a
 * card payment, reports the active subscription, pages through payment history and removes saved
 * card details. Each method first resolves the account owner, which is the user's ParentId when
 * set and otherwise the user's own id. Payments and billing info are then read or written under
 * that owner, so sub-users share the owner's subscription. Most data access goes through the
 * billing repository, while the database context wraps ChoosePlan in a transaction and looks up a
 * plan in ActiveBilling. Results come back as a ResponseType with an HTTP-style status code, and
 * four of the five public methods turn exceptions into a 500 response.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.DTO.BillingsDto;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Repositories.BillingRepositories;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Hosting;
using e_signature_dotnet.src.Configurations.Enums;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Configuration;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Utils.PaymentCards;
using CardEnums = e_signature_dotnet.src.Configurations.Enums.CardEnums;
using e_signature_dotnet.src.Models;

namespace e_signature_dotnet.src.Services.BillingServices;

public class BillingService : IBillingService
{
    private readonly IBillingRepository _repository;
    private readonly IJwtToken _jwtToken;
    private readonly IMailSender _mailSender;
    private readonly IConfiguration _configuration;
    private readonly IWebHostEnvironment _environment;
    /// <summary>
    /// Used directly, beside the repository, to open the database transaction in ChoosePlan and to
    /// query plans in ActiveBilling.
    /// </summary>
    private readonly DatabaseContext _context;
    private readonly ITimezoneHelper _timezoneHelper;

    public BillingService(IBillingRepository repository, IJwtToken jwtToken, IMailSender mailSender, IConfiguration configuration
                        , IWebHostEnvironment environment, DatabaseContext context, ITimezoneHelper timezoneHelper)
    {
        _repository = repository;
        _jwtToken = jwtToken;
        _mailSender = mailSender;
        _configuration = configuration;
        _environment = environment;
        _context = context;
        _timezoneHelper = timezoneHelper;
    }

    /// <summary>
    /// Returns every plan grouped by billing period, plus the id of the plan the owner currently
    /// has. This method has no try/catch, so repository exceptions propagate to the caller.
    /// </summary>
    public async Task<ResponseType> GetBillings()
    {
        int userId = _jwtToken.ExtractUserId();

        // Get user
        var user = await _repository.GetUsersAsync(userId);
        // A sub-user sees the parent's subscription, so all later lookups use the owner id.
        var parentId = user.ParentId == null ? user.Id : user.ParentId;

        // Get latest payment
        var latestPayment = await _repository.GetLatestPaymentAsync(parentId);

        // Declared as object so it can hold either an empty string or a plan id. An empty string
        // means there is no current plan.
        object CurrentPackage = string.Empty;


        if (latestPayment != null)
        {
            // An expired latest payment counts as no plan. For example, an EndDate of yesterday
            // gives an empty string, while an EndDate of next week gives that payment's PlanId.
            CurrentPackage = latestPayment.EndDate < DateTime.UtcNow ? string.Empty : latestPayment.PlanId;
        }

        var package = await _repository.GetAllPlansAsync().Result.ToListAsync();
        var result = new List<ViewAllPackagesDto>();

        foreach (var item in package)
        {
            ViewAllPackagesDto viewAllPackagesDto = new ViewAllPackagesDto();
            viewAllPackagesDto.Id = item.Id;
            viewAllPackagesDto.Name = item.Name;
            viewAllPackagesDto.Type = item.Type;
            viewAllPackagesDto.Price = item.Price;

            result.Add(viewAllPackagesDto);
        }

        // The 404 is returned only when there are no plans at all. An owner without a payment
        // still gets the plan list.
        if (result.Count == 0)
        {
            return new ResponseType { StatusCode = 404, Message = "Data not found." };
        }

        // Plans whose Type is neither Monthly nor Yearly are left out of both lists.
        var finalResult = new Dictionary<string, List<ViewAllPackagesDto>>
        {
            ["monthly"] = result.Where(p => p.Type == e_signature_dotnet.Configurations.Enums.PlanType.Monthly).ToList(),
            ["yearly"] = result.Where(p => p.Type == e_signature_dotnet.Configurations.Enums.PlanType.Yearly).ToList()
        };

        return new ResponseType
        {
            StatusCode = 200,
            Message = "Data found.",
            Data = new { finalResult, CurrentPackage }
        };
    }

    /// <summary>
    /// Records a payment for the chosen plan under the account owner, marks the owner as subscribed
    /// or renewed, stores or updates the owner's billing info and emails a receipt. All of this
    /// runs in one transaction. The transaction is committed only on the success path, and the
    /// explicit failure branches roll it back.
    /// </summary>
    public async Task<ResponseType> ChoosePlan(SubscribePlanDto subscribePlanDto, int userId, CancellationToken cancellationToken)
    {
        using var transaction = await _context.Database.BeginTransactionAsync();

        try
        {
            // The card type is inferred from the card number. An unrecognised number is rejected
            // before any database work.
            CardEnums.CardType cardType = Card.FindCardType(subscribePlanDto.CardNumber);
            string getCardType = cardType.ToString();

            // if card type is null or invalid
            if (getCardType == CardEnums.CardType.UnKnownCardType.ToString())
            {
                return new ResponseType { StatusCode = 409, Message = "Invalid card type! Please provide a valid card number." };
            }

            long getTransactionId = await _repository.GenerateUniqueTransactionIdAsync();
            //Get User
            User user = await _repository.GetUsersAsync(userId);
            // With a null user, parentId is null and the flow reaches the "User not found" branch
            // further down.
            var parentId = user == null || user.ParentId == null ? user?.Id : user.ParentId;


            //Date Validation
            string inputDateString = subscribePlanDto.ExpirationDate;
            // The expiry is parsed as month/two-digit year, so "03/29" becomes 1 March 2029. If
            // parsing fails, expirationDate stays at DateTime's default value and the method
            // continues, storing that value in the billing info.
            if (DateTime.TryParseExact(inputDateString, "MM/yy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var expirationDate))
            {
                DateTime maxDate = DateTime.UtcNow.AddYears(10);
                // Only dates more than ten years past now are rejected here.
                if (expirationDate > maxDate)
                {
                    return new ResponseType { StatusCode = 409, Message = "Invalid date format." };
                }
            }

            if (user != null)
            {
                //Get Package
                Plan? package = await _repository.GetPlanByIdAsync(subscribePlanDto.PlanId).Result.FirstOrDefaultAsync();
                if (package != null)
                {
                    // A monthly plan runs 30 days from now and any other type runs 365 days. For
                    // example, a start date of 1 January gives a monthly end date of 31 January.
                    Payment payment = new Payment
                    {
                        Amount = Convert.ToDecimal(package.Price),
                        StartDate = DateTime.UtcNow,
                        EndDate = package.Type == e_signature_dotnet.Configurations.Enums.PlanType.Monthly ? DateTime.UtcNow.AddDays(30) : DateTime.UtcNow.AddDays(365),
                        Status = e_signature_dotnet.Configurations.Enums.PaymentStatus.Paid,
                        PlanId = package.Id,
                        UserId = parentId ?? user.Id,
                        TransactionId = getTransactionId,
                        CardLastFourDigits = Convert.ToInt32(GetLastDigits(subscribePlanDto.CardNumber, 4)),
                        CardType = getCardType,
                        StripeCustomerId = subscribePlanDto.StripeCustomerId,
                        StripeTransactionId = subscribePlanDto.StripePaymentId
                    };

                    // The account owner pays; a first payment subscribes, a later one renews.
                    var owner = parentId == user.Id ? user : await _repository.GetUsersAsync(parentId.Value);
                    // This lookup runs before the new payment is added, so it is meant to reflect
                    // only earlier payments. No earlier payment gives Subscribed, and otherwise
                    // the status is Renewed.
                    owner.SubscriptionStatus = await _repository.GetLatestPaymentAsync(owner.Id) == null ? SubscriptionStatus.Subscribed : SubscriptionStatus.Renewed;

                    //Add Billing
                    await _repository.AddPaymentAsync(payment);

                    //Get Billing
                    var existingBilling = await _repository.GetBillingInfoAsync(parentId).Result.FirstOrDefaultAsync();

                    //Add/Update Billing Info
                    var billing = existingBilling ?? new BillingInfo();
                    billing.Country = subscribePlanDto.Country;
                    billing.CardHolderName = subscribePlanDto.CardHolderName;
                    billing.CardNumber = subscribePlanDto.CardNumber;
                    billing.State = subscribePlanDto.State;
                    billing.Address1 = subscribePlanDto.Address1;
                    billing.Address2 = subscribePlanDto.Address2;
                    billing.ExpirationDate = expirationDate;
                    billing.Cvv = Convert.ToInt32(subscribePlanDto.Cvv);
                    billing.City = subscribePlanDto.City;


                    // An existing record is updated in place. A new record gets the owner id
                    // attached first, and the boolean tells the repository which case applies.
                    if (existingBilling != null)
                    {
                        await _repository.UpsertBillingInfoAsync(existingBilling, true);
                    }
                    else
                    {
                        billing.UserId = parentId ?? user.Id;
                        await _repository.UpsertBillingInfoAsync(billing, false);
                    }

                    //Send reciept to Email
                    try
                    {
                        // Any failure while building or sending the receipt is swallowed, so an
                        // email problem never prevents the commit.
                        string fUrl = _configuration["FrontEndURL:URL"];
                        string template = PaymentSuccessEmailTemplate.GetTemplate();
                        template = template.Replace("{{furl}}", fUrl);
                        template = template.Replace("[[plan]]", package.Name);
                        template = template.Replace("[[transactionid]]", getTransactionId.ToString());

                        // The card is shown as its type followed by the last four characters, for
                        // example "Visa 4242".
                        template = template.Replace("[[cardtype]]", getCardType + " " + subscribePlanDto.CardNumber.Substring(subscribePlanDto.CardNumber.Length - 4));
                        template = template.Replace("[[username]]", user.FirstName);
                        template = template.Replace("[[email]]", user.Email);
                        template = template.Replace("[[amount]]", package.Price.ToString());
                        template = template.Replace("[[mobile]]", user.PhoneNumber);
                        await _mailSender.SendEmail(user.Email, $"EzSignDocu Payment Receipt", template);
                    }
                    catch (Exception)
                    {
                    }

                    var pmtSuccess = new PaymentSuccessfullDto()
                    {
                        TransactionId = getTransactionId,
                        PaymentType = getCardType + " " + subscribePlanDto.CardNumber.Substring(subscribePlanDto.CardNumber.Length - 4),
                        RecipientName = user.FirstName + " " + user.LastName,
                        MobileNumber = user.PhoneNumber,
                        Email = user.Email,
                        AmountPaid = $"$ {package.Price}",
                        planType = package.Type.ToString(),
                        PlanName = package.Name
                    };

                    // The commit happens only after the payment, the billing info and the response
                    // object are all in place.
                    await transaction.CommitAsync();
                    return new ResponseType { StatusCode = 200, Message = package.Name + " subscribed successfully.", Data = pmtSuccess };
                }

                await transaction.RollbackAsync();
                return new ResponseType { StatusCode = 404, Message = "Package not found." };
            }

            await transaction.RollbackAsync();
            return new ResponseType { StatusCode = 404, Message = "User not found." };
        }
        catch (Exception ex)
        {
            // Any exception in the steps above, including bad card digits or CVV conversion,
            // undoes the whole transaction and is reported as 500 with the exception message.
            await transaction.RollbackAsync();
            return new ResponseType { StatusCode = 500, Message = ex.Message };
        }
    }

    /// <summary>
    /// Describes the owner's most recent payment as the active billing: plan, amount, period,
    /// expiry, next amount and card details. The lookup does not check whether EndDate has passed.
    /// </summary>
    public async Task<ResponseType> ActiveBilling()
    {
        try
        {
            ActiveBillingDto activeBillingDto = new ActiveBillingDto();
            int userId = _jwtToken.ExtractUserId();

            //Get User
            var userBilling = await _repository.GetUserWithBillingAsync(userId);

            if (userBilling != null)
            {
                var parentId = userBilling.ParentId == null ? userBilling.Id : userBilling.ParentId;

                // The owner is loaded with billing info, because card details are read from the
                // owner rather than from a sub-user.
                var parent = await _repository.GetUserWithBillingAsync(parentId);

                //Get User Latest payment
                var latestPayment = await _repository.GetLatestPaymentAsync(parentId);



                if (latestPayment != null)
                {

                    //Get nex plan
                    var nextPlan = await _context.Plans.Where(x => x.Id == latestPayment.PlanId).FirstOrDefaultAsync();

                    activeBillingDto.PlanName = latestPayment.Plan.Name;
                    activeBillingDto.Amount = $"{latestPayment.Amount}";
                    activeBillingDto.duration = latestPayment.Plan.Type == e_signature_dotnet.Configurations.Enums.PlanType.Monthly ? "Monthly" : "Yearly";
                    activeBillingDto.cardType = latestPayment.CardType;
                    activeBillingDto.ExpirationDate = latestPayment.EndDate.ToString("MM/dd/yyyy");
                    activeBillingDto.NextPayableAmount = $"{nextPlan.Price}";

                    // Card details are filled in only when the owner still has a billing record,
                    // for example one not deleted by Removecard. The holder name comes through the
                    // payment's user and the expiry comes from the owner's record.
                    if (parent.Billing is not null)
                    {
                        activeBillingDto.LastFourDigits = latestPayment.CardLastFourDigits;
                        activeBillingDto.CardHolderName = latestPayment.User.Billing.CardHolderName;
                        activeBillingDto.CardExpiry = parent.Billing.ExpirationDate.ToString("MM/yy");
                    }
                    return new ResponseType { StatusCode = 200, Message = "Active billing fetched successfully", Data = activeBillingDto };
                }
                return new ResponseType { StatusCode = 404, Message = "No active billing found." };
            }

            return new ResponseType { StatusCode = 404, Message = "User not found." };
        }
        catch (Exception ex)
        {

            return new ResponseType { StatusCode = 500, Message = ex.Message };
        }
    }

    /// <summary>
    /// Returns one page of the owner's payments, with dates converted to the caller's timezone and
    /// format. pageNo is zero-based.
    /// </summary>
    public async Task<ResponseType> BillingHistory(int pageNo, int pageSize)
    {
        try
        {
            int userId = _jwtToken.ExtractUserId();

            //Get User
            var user = await _repository.GetUsersAsync(userId);
            var parentId = user.ParentId == null ? user.Id : user.ParentId;



            //Get All billing histories.
            var query = await _repository.BillingHistory(parentId);

            // Pagination calculations
            int skip = pageNo * pageSize;
            // This counts the full filtered query before paging, so totalCount covers all pages.
            int totalCount = query.Count();
            bool hasNext = totalCount > skip + pageSize;
            bool hasPrevious = pageNo > 0;
            int totalPages = (int)Math.Ceiling((double)totalCount / pageSize);

            var billingHistories = await query.Skip(skip).Take(pageSize).ToListAsync();

            // The helper's settings are used when present, with fixed defaults otherwise. The date
            // format uses token style and is converted to a .NET pattern before formatting.
            string timezone = _timezoneHelper.GetTimezone() ?? "America/Los_Angeles";
            string dateFormat = _timezoneHelper.GetDateFormat() ?? "MMM DD, YYYY";
            string timeFormat = _timezoneHelper.GetTimeFormat() ?? "h:mm tt";

            List<ViewAllBillingHistoryDto> viewAllBillingHistoryDtos = new List<ViewAllBillingHistoryDto>();
            foreach (var item in billingHistories)
            {
                // CreatedAt is converted once per row into the chosen timezone. Only the date part
                // is written out.
                DateTime dt = _timezoneHelper.ConvertToLocalTime(item.CreatedAt, timezone);

                ViewAllBillingHistoryDto viewAllBillingHistoryDto = new ViewAllBillingHistoryDto();
                viewAllBillingHistoryDto.Id = item.Id;
                viewAllBillingHistoryDto.TransactionId = item.TransactionId.ToString();
                viewAllBillingHistoryDto.PaymentType = item.CardType;
                viewAllBillingHistoryDto.SubscriptionPlan = item.Plan.Name;
                viewAllBillingHistoryDto.Date = dt.ToString(_timezoneHelper.ConvertToDotNetDateFormat(dateFormat));
                viewAllBillingHistoryDto.Amount = $"$ {item.Amount}";
                viewAllBillingHistoryDto.Status = item.Status.ToString();
                viewAllBillingHistoryDto.ReceipientName = item.User?.FirstName + " " + item.User?.LastName;
                viewAllBillingHistoryDto.Email = item.User.Email ?? "";
                viewAllBillingHistoryDto.Phone = item.User.PhoneNumber ?? "";

                viewAllBillingHistoryDtos.Add(viewAllBillingHistoryDto);
            }

            // A page past the end gives an empty list and therefore a 404, even when totalCount is
            // greater than zero.
            if (viewAllBillingHistoryDtos.Count > 0)
            {
                return new ResponseType { StatusCode = 200, Message = "Billing histories fetched successfully", Data = new { hasNext, hasPrevious, pageNumber = pageNo, totalCount, totalPages, viewAllBillingHistoryDtos } };
            }

            return new ResponseType { StatusCode = 404, Message = "No record found." };
        }
        catch (Exception ex)
        {
            return new ResponseType { StatusCode = 500, Message = ex.Message };
        }
    }



    /// <summary>
    /// Deletes the owner's saved billing record, which affects every sub-user of that account. The
    /// repository's boolean result maps to 200 on success and 409 otherwise.
    /// </summary>
    public async Task<ResponseType> Removecard()
    {
        try
        {
            int userId = _jwtToken.ExtractUserId();

            //Get User
            var user = await _repository.GetUsersAsync(userId);
            var parentId = user.ParentId == null ? user.Id : user.ParentId;

            var removeCard = await _repository.RemoveBillingInfoAsync(parentId);
            if (removeCard)
            {
                return new ResponseType { StatusCode = 200, Message = "Card removed successully." };
            }
            return new ResponseType { StatusCode = 409, Message = "Error while removing the card." };

        }
        catch (Exception ex)
        {
            return new ResponseType { StatusCode = 500, Message = ex.Message };
        }
    }

    /// <summary>
    /// Returns the trailing numberOfDigits characters, so "4111111111111111" with 4 gives "1111". A
    /// shorter input returns a fixed message instead of digits, and the caller's integer conversion
    /// then fails.
    /// </summary>
    static string GetLastDigits(string cardNumber, int numberOfDigits)
    {
        if (cardNumber.Length >= numberOfDigits)
        {
            int startIndex = cardNumber.Length - numberOfDigits;
            return cardNumber.Substring(startIndex);
        }
        return "Invalid Card Number";
    }
}
