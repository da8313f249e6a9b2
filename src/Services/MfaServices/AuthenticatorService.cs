/*
 * Reads, sets and clears a user's two-factor authenticator secret on the Users table through the
 * injected database context. Each method parses the string user id and loads the matching user. It
 * returns a ResponseType with an HTTP-style status code rather than throwing: 404 when no user
 * matches, 200 on success, and 500 for any exception, including a userId that int.Parse rejects.
 * The add and remove methods change tracked entity fields and persist them with one
 * SaveChangesAsync call.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Utils;
using e_signature_dotnet.src.DTO.Mfa;
using e_signature_dotnet.src.Configurations.Enums;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.MfaServices
{
    public class AuthenticatorService : IMfaAuthenticatorInterface, IAppService
    {
        private readonly DatabaseContext _context;

        public AuthenticatorService(DatabaseContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns the stored key only when two-factor is enabled. Otherwise the response still
        /// carries the id and the false flag, with AuthenticatorKey left unset and a prompt
        /// message.
        /// </summary>
        public async Task<ResponseType> GetAuthenticatorKeyAsync(ProfileUserIdRequest request)
        {
            try
            {
                // A null or non-numeric userId throws here and ends in the 500 branch below.
                int userId = int.Parse(request.userId);

                var user = await _context.Users.Where(x => x.Id == userId).FirstOrDefaultAsync();
                if (user == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "User not found" };
                }

                var response = new MfaAuthenticatorTokenResponse
                {
                    Id = user.Id.ToString(),
                    IsTwoFactorEnabled = user.IsTwoFactorEnabled
                };

                if (!user.IsTwoFactorEnabled)
                {
                    return new ResponseType 
                    { 
                        StatusCode = 200, 
                        Message = "No authenticator is currently set up for your account. Please add one to continue.",
                        Data = response 
                    };
                }

                response.AuthenticatorKey = user.AuthenticatorKey;

                return new ResponseType 
                { 
                    StatusCode = 200, 
                    Message = "Authenticator details fetched successfully", 
                    Data = response 
                };
            }
            catch (Exception ex)
            {
                // Uses the inner exception's message when there is one, otherwise the outer one.
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        /// <summary>
        /// Stores the client-supplied token as the key unchanged, so calling this again overwrites
        /// any earlier key.
        /// </summary>
        public async Task<ResponseType> AddAuthenticatorAsync(CreateMfaAuthTokenRequest request)
        {
            try
            {
                int userId = int.Parse(request.userId);

                var user = await _context.Users.Where(x => x.Id == userId).FirstOrDefaultAsync();
                if (user == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "User not found" };
                }

                user.AuthenticatorKey = request.Token;
                user.AuthenticatorType = AuthenticatorTypeEnum.Google;
                // Setting this flag true is what lets GetAuthenticatorKeyAsync return the key
                // afterward.
                user.IsTwoFactorEnabled = true;

                await _context.SaveChangesAsync();

                return new ResponseType { StatusCode = 200, Message = "Congrats! You have successfully added the authenticator." };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<ResponseType> RemoveAuthenticatorAsync(ProfileUserIdRequest request)
        {
            try
            {
                int userId = int.Parse(request.userId);

                var user = await _context.Users.Where(x => x.Id == userId).FirstOrDefaultAsync();
                if (user == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "User not found" };
                }

                // The key and the flag are cleared together so GetAuthenticatorKeyAsync cannot
                // return a leftover key. The type is set to Google rather than cleared.
                user.AuthenticatorKey = null;
                user.AuthenticatorType = AuthenticatorTypeEnum.Google;
                user.IsTwoFactorEnabled = false;

                await _context.SaveChangesAsync();

                return new ResponseType { StatusCode = 200, Message = "Congrats! You have successfully removed the authenticator." };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }
    }
}
