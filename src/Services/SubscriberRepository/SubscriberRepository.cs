/*
 * Manages subscriber accounts through the EF Core context: a filtered, paged listing of non-admin
 * users, a single-user view, creation, partial updates, status changes and bulk deletion. Creation
 * runs in one transaction that saves the user, emails a tokenised invitation link, then seeds a
 * default organization and its eight ordered document cards. The single-user view asks cloud
 * storage for a signed profile-image URL. The methods share no state beyond the injected context,
 * so they can be called in any order.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.SubscriberDto;
using e_signature_dotnet.src.DTO.ViewUserDto;
using e_signature_dotnet.src.DTO.OrganizationsDTO;
using e_signature_dotnet.src.EmailTemplates;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Services.GoogleCloudStorage;
using e_signature_dotnet.src.Services.SubscriberRepository;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace e_signature_dotnet.src.Services.SubscriberRepository;

public class SubscriberRepository : ISubscriberRepository
{
    private readonly DatabaseContext _context;
    private readonly IGoogleCloudStorageService _googleStorage;
    private readonly IConfiguration _configuration;
    private readonly IJwtToken _jwtToken;
    private readonly IMailSender _mailSender;
    public SubscriberRepository(DatabaseContext context,  IGoogleCloudStorageService googleStorage, IConfiguration configuration, IJwtToken jwtToken,IMailSender mailSender)
    {
        _context = context;
        _googleStorage = googleStorage;
        _configuration = configuration;
        _jwtToken= jwtToken;
        _mailSender= mailSender;
    }

    public async Task<object> GetSubscribersAsync(int pageNo, int pageSize, string firstName, string lastName, string phoneNumber,string email,string status)
    {
        // Pages are zero-based, so this is the number of rows to skip; for example, pageNo 2 with
        // pageSize 10 skips 20 rows.
        int order = (int)(pageNo * pageSize );
        var userRole = await _context.UserRole.Where(x => x.Name.ToLower() == "admin").FirstOrDefaultAsync();
        // Users whose role is named exactly "Admin" or "Admin Staff" are left out, and the
        // projection stays an IQueryable so the filters below join the same SQL query.
        var user = _context.Users.Include(u => u.UserRole)
                            .Where(u => u.UserRole.Name != "Admin" && u.UserRole.Name != "Admin Staff")
                            .Select(user => new ViewAllSubscriberDto
                            {
                                Id = user.Id,
                                FirstName = user.FirstName,
                                LastName = user.LastName,
                                PhoneNumber = user.PhoneNumber,
                                Email = user.Email,
                                Status = user.Status.ToString(),
                                stringEnum = user.Status,
                                CreatedAt = user.CreatedAt,
                    });
        // A null filter is ignored; a non-null one narrows the list by a case-insensitive
        // substring match on that column.
        if (firstName != null)
        {
            user = user.Where(x => x.FirstName.ToLower().Contains(firstName.ToLower()));
        }
        if (lastName != null)
        {
            user = user.Where(x => x.LastName.ToLower().Contains(lastName.ToLower()));
        }
        if (phoneNumber != null)
        {
            user = user.Where(x => x.PhoneNumber.ToLower().Contains(phoneNumber.ToLower()));
        }
        if (email != null)
        {
            user = user.Where(x => x.Email.ToLower().Contains(email.ToLower()));
        }
        // The status text is parsed to UserStatus ignoring case; a value that does not parse
        // becomes null, and the filter then compares each row's status to null.
        if (!string.IsNullOrEmpty(status))
        {
            UserStatus? userStatus;
            if (Enum.TryParse(status, true, out UserStatus parsedStatus))
            {   
                userStatus = parsedStatus;            
            }
            else
            {
                userStatus = null;
            }
            user = user.Where(x=> x.stringEnum == userStatus);
        }
        // The total is counted on the filtered query before paging, in a separate synchronous
        // round trip.
        var totalCount = user.Count();
        // For example, 25 matches with pageNo 1 and pageSize 10 gives order 10, and 25 > 20, so
        // hasNext is true; with pageNo 2, 25 > 30 is false.
        var hasNext = totalCount > (order + pageSize);
        var hasPrevious = pageNo > 0;
        var offset = pageNo ;
        var limit = totalCount;
        // This rounds up, so 25 matches at pageSize 10 gives 3 pages.
        var totalPages = (int)Math.Ceiling((double)limit / (double)pageSize);
        // Rows are sorted newest first before Skip and Take, so each page is a consistent slice of
        // that order.
        var result = await user.OrderByDescending(x => x.CreatedAt).Skip(order).Take(pageSize).ToListAsync();
        // The response is an anonymous object: offset carries the page number, and total carries
        // the filtered count.
        return new
        {
            hasNext = hasNext,
            offset = offset,
            hasPrevious = hasPrevious,
            total = limit,
            pages = totalPages,
            recentDocs = result,
        };
    }
    public async Task<ViewUserDto?> GetSubscriberByIdAsync(int id)
    {
        // Cover image and organizations are eagerly loaded, so the mapping below needs no further
        // queries; an unknown id returns null.
        var user = await _context.Users
            .Include(u => u.CoverImage)
            .Include(u => u.Organizations)
            .FirstOrDefaultAsync(u => u.Id == id);
        if (user == null) return null;
        // With no stored image path, the profile image falls back to an avatar-service URL built
        // from first and last name. Otherwise it is a signed storage URL requested with a lifetime
        // argument of 30. Only an exactly empty CustomCoverColor becomes "#000000"; a null passes
        // through.
        var response=new ViewUserDto
        {
            Id=user.Id,
            FirstName= user.FirstName,
            LastName = user.LastName,
            PhoneNumber= user.PhoneNumber,
            Email= user.Email,
            Status=user.Status.ToString(),
            ProfileImage= string.IsNullOrEmpty(user.ImageProfile) ? "https://ui-avatars.com/api/?name=" + user.FirstName + user.LastName : await _googleStorage.GetSignedUrlAsync(user.ImageProfile, 30),
            coverPhoto= user.CoverImage == null ? null : user.CoverImage.Image,
            coverPhotoType= user.CoverImage ==null ? null : user.CoverImage.ImageType.ToString(),
            coverColor= user.CustomCoverColor =="" ? "#000000" : user.CustomCoverColor,
            CountryCode=user.CountryCode,
            Organizations=new List<OrganizationDto>()
        };

        // Each organization is copied into a DTO without its Id.
        foreach(var org in user.Organizations)
        {
            var resOrg = new OrganizationDto
            {
                Name = org.Name,
                PhoneNumber = org.PhoneNumber,
                Address = org.Address,
                City = org.City,
                State = org.State,
                OrganizationZipCode = org.OrganizationZipCode,
                Country = org.Country,
            };
            response.Organizations.Add(resOrg);
        }
        return response;
    }


    public async Task CreateSubscriberAsync(SubscriberDto subscriber)
    {
        // Every save below runs inside this transaction, so any exception rolls back the user, the
        // organization and the cards together and is then rethrown.
        using var transaction = await _context.Database.BeginTransactionAsync();
        try
        {
            // Duplicate emails are rejected by exact equality before anything is written.
            var isUserExists = await _context.Users.FirstOrDefaultAsync(u => u.Email == subscriber.Email);
            if (isUserExists != null)
            {
                throw new Exception("Email already taken.");
            }

            // If no role named "User" exists, reading userRole.Id throws, and the catch block
            // rolls the transaction back.
            var userRole = await _context.UserRole.Where(x => x.Name =="User").FirstOrDefaultAsync();
            var user = new User()
            {
                FirstName = subscriber.FirstName,
                LastName = subscriber.LastName,
                PhoneNumber = subscriber.PhoneNumber,
                Email=subscriber.Email,
                Status = UserStatus.Active,
                UserRoleId = userRole.Id
            };
            _context.Users.Add(user);
            // The user is saved first so it has a database Id before the token is generated and
            // before it is linked to the organization.
            await _context.SaveChangesAsync();

            var Token = _jwtToken.GenerateToken(user);
            var FrontEndUrl = _configuration["FrontEndURL:URL"];
            // The invitation link joins the FrontEndURL:URL setting, the accept-invitation route
            // and the generated token.
            var emailLink = $"{FrontEndUrl}/auth/accept-invitation?token={Token}";
            var mailtemplate = NewMemberInvitationRequestMailTemplate.GetTemplate(emailLink);
            await _mailSender.SendEmail(user.Email, "You are Requested to Join EzSignDocu", mailtemplate);

            // The list order sets each card's Index: the counter starts at 1, so "Sent Documents"
            // gets 1 and "Cancelled Documents" gets 8.
            List<string> CardNames = new() { "Sent Documents", "Draft Documents", "Declined Documents", "Expired Documents", "Completed Documents", "Viewed Documents", "Revised Documents", "Cancelled Documents" };
            var index = 1;
            var DummyorganizationDetail = new Organization()
            {
                Name = "MyOrganization",
                Address = "",
                City = "",
                Country = "",
                PhoneNumber = "",
                CountryCode = "US-1",
                State = "",
                OrganizationZipCode = "",
                User = user,
            };
            _context.Organizations.Add(DummyorganizationDetail);
            // The organization must be saved to get its Id before it can be set as the user's
            // active organization.
            await _context.SaveChangesAsync();
            user.ActiveOrganizationId= DummyorganizationDetail.Id;
            _context.Users.Update(user);
            await _context.SaveChangesAsync();
            foreach (string cardName in CardNames)
            {
                var card = new OrganizationCardIndexing();
                card.CardName = cardName;
                card.OrganizationId = DummyorganizationDetail.Id;
                card.Index = index;
                _context.organizationCardIndexings.Add(card);
                // Each card is saved on its own as the loop runs, all within the same transaction.
                await _context.SaveChangesAsync();
                index++;
            }

            await transaction.CommitAsync();
        }
        catch (Exception)
        {
            await transaction.RollbackAsync();
            throw;
        }
    }

    /// <summary>
    /// Fields left null in the DTO keep their stored values, while an empty string overwrites them.
    /// One SaveChanges persists both the user and the organization changes.
    /// </summary>
    public async Task<User> UpdateSubscriberAsync(int id, UpdateSubscriberDto updatedSubscriber)
    {
        try
        {
            var user = await _context.Users.FindAsync(id);
            // An unknown id throws ArgumentException rather than returning null.
            if (user == null) throw new ArgumentException("User not found");

            user.FirstName = updatedSubscriber.FirstName ==null ? user.FirstName : updatedSubscriber.FirstName;
            user.LastName = updatedSubscriber.LastName == null ? user.LastName : updatedSubscriber.LastName;
            user.PhoneNumber = updatedSubscriber.PhoneNumber == null ? user.PhoneNumber : updatedSubscriber.PhoneNumber;
            user.Email = updatedSubscriber.Email == null ? user.Email : updatedSubscriber.Email;
            user.CountryCode = updatedSubscriber.CountryCode==null ? user.CountryCode : updatedSubscriber.CountryCode;

            _context.Users.Update(user);

            // Only the first organization whose UserId matches is updated; a user with no
            // organization updates only the user row.
            var res = await _context.Organizations.Where(o => o.UserId == id).FirstOrDefaultAsync();
            if(res != null)
            {
                res.Name = updatedSubscriber.OrgName == null ? res.Name : updatedSubscriber.OrgName;
                res.PhoneNumber = updatedSubscriber.OrgPhoneNumber == null ? res.PhoneNumber : updatedSubscriber.OrgPhoneNumber;
                res.Address = updatedSubscriber.OrgAddress == null ? res.Address : updatedSubscriber.OrgAddress;
                res.City = updatedSubscriber.OrgCity == null ? res.City : updatedSubscriber.OrgCity;
                res.State = updatedSubscriber.OrgState == null ? res.State : updatedSubscriber.OrgState;
                res.OrganizationZipCode = updatedSubscriber.OrgZipCode == null ? res.OrganizationZipCode : updatedSubscriber.OrgZipCode;
                res.Country = updatedSubscriber.OrgCountry == null ? res.Country : updatedSubscriber.OrgCountry;
                _context.Organizations.Update(res);
            }           
            await _context.SaveChangesAsync();
            return user;
        }
        catch (Exception)
        {
            throw;
        }
    }
    public async Task<bool> UpdateSubscriberStatus(UpdateSubscriberStatusDto updateSubscriberStatus)
    {
        try
        {
            var user = await _context.Users.FindAsync(updateSubscriberStatus.UserId);
            if (user != null)
            {
                // Only "active" or "blocked", in any letter case, changes the status. Any other
                // value saves the user unchanged and still returns true.
                if (updateSubscriberStatus.Status.ToLower() == "active")
                {
                    user.Status = UserStatus.Active;
                }
                if (updateSubscriberStatus.Status.ToLower() == "blocked")
                {
                    user.Status = UserStatus.Blocked;
                }
                _context.Users.Update(user);
                await _context.SaveChangesAsync();
                return true;
            }
            return false;
        }
        catch(Exception)
        {
            // A missing user and any exception, including a null Status string, both return false.
            return false;
        }
    }

    public async Task DeleteMultipleSubscribersAsync(List<int> ids)
    {
        // Ids with no matching user are skipped, and duplicate ids resolve to the same tracked
        // entity.
        foreach (var id in ids)
        {
            var user = await _context.Users.FindAsync(id);
            if (user != null)
            {
                _context.Users.Remove(user);
            }
        }
        // All removals are sent in one SaveChanges call after the loop.
        await _context.SaveChangesAsync();
    }
}
