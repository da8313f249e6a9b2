/*
 * Reports whether a JWT's reset-date claim disagrees with the user's stored last reset, comparing
 * UTC calendar dates only; a blank token, a missing claim or an unparsable claim counts as a
 * mismatch.
 */
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;

namespace e_signature_dotnet.src.Utils.SessionReset;

public static class SessionResetTokenValidator
{
    public const string SessionResetClaimType = "SessionResetDateUtc";

    public static bool IsSessionResetMismatch(string jwt, DateTime? userLastSessionResetDateUtc)
    {
        if (string.IsNullOrWhiteSpace(jwt))
        {
            return true;
        }

        if (!userLastSessionResetDateUtc.HasValue)
        {
            // A user with no stored reset has nothing to compare against, so any non-blank token
            // passes.
            return false;
        }

        var handler = new JwtSecurityTokenHandler();
        // ReadJwtToken only decodes the token without checking its signature, and throws on
        // malformed input.
        var token = handler.ReadJwtToken(jwt);
        var claimValue = token.Claims.FirstOrDefault(c => c.Type == SessionResetClaimType)?.Value;
        if (string.IsNullOrWhiteSpace(claimValue))
        {
            return true;
        }

        if (!DateTime.TryParse(claimValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var claimUtc))
        {
            return true;
        }

        // RoundtripKind keeps a trailing Z or offset, so the claim is converted to UTC before its
        // time is dropped.
        var claimUtcNormalized = claimUtc.ToUniversalTime().Date;
        var currentResetUtc = DateTime.SpecifyKind(userLastSessionResetDateUtc.Value, DateTimeKind.Utc).Date;
        return claimUtcNormalized != currentResetUtc;
    }
}
