/*
 * JWT contract: parameterless methods extract the user id, timezone and formats; GenerateToken
 * overloads take a user plus optional validity days or organization, and the organization overload
 * shares GenerateClaims' parameters.
 */
using e_signature_dotnet.Models;
using System.Security.Claims;

namespace e_signature_dotnet.Utils.TokenClaims
{
    public interface IJwtToken
    {
        int ExtractUserId();
        string ExtractTimezone();
        string ExtractDateFormat();
        string ExtractTimeFormat();
        string GenerateToken(User user);
        string GenerateToken(User user, int validityInDays);
        string GenerateToken(User user, Organization organization);
        Claim[] GenerateClaims(User user, Organization organization);
    }
}
