/*
 * Builds and reads JWT claims for the signed-in user. GenerateToken looks up the user's active
 * organization when none is given, turns the user and organization into claims through
 * GenerateClaims, and signs them with HMAC-SHA256. The key comes from JwtToken:Token, and the
 * issuer and audience come from the Jwt section. The Extract methods read the same claim names
 * (Uid, Timezone, DateFormat, TimeFormat) back from the current request's identity, so the names
 * in both places must stay in step.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.Utils.TokenClaims;
using ExpressTimezone;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace e_signature_dotnet.Utils.TokenClaims
{
    public class JwtToken : IJwtToken
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IConfiguration _config;
        private readonly DatabaseContext _dbContext;

        public JwtToken(IHttpContextAccessor httpContextAccessor, IConfiguration config, DatabaseContext dbContext)
        {
            _httpContextAccessor = httpContextAccessor;
            _config = config;
            _dbContext = dbContext;
        }
        /// <summary>
        /// Reads the Uid claim of the current request and returns 0 when the claim is missing or
        /// isn't an integer, so 0 means no user. Unlike the other readers it dereferences
        /// HttpContext without a null check, so it expects to run inside a request.
        /// </summary>
        public int ExtractUserId()
        {
            ClaimsIdentity? identity = _httpContextAccessor.HttpContext!.User.Identity as ClaimsIdentity;
            Claim? userClaim = identity?.FindFirst("Uid");

            if (userClaim != null && int.TryParse(userClaim.Value, out int userId))
            {
                return userId;
            }

            return 0;
        }

        /// <summary>
        /// Get Current User timezone
        /// </summary>
        /// <returns>Timezone</returns>
        public string? ExtractTimezone()
        {
            // Returns null when there is no request, user or claims identity, and also when the
            // identity has no Timezone claim. If several Timezone claims exist, only the first is
            // used.
            ClaimsIdentity? identity = _httpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;

            if (identity == null)
            {
                return null;
            }

            string? timezone = identity.Claims
                .Where(c => c.Type == "Timezone")
                .Select(x => x.Value)
                .FirstOrDefault();

            return timezone;
        }

        /// <summary>
        /// Get Current User Date Format
        /// </summary>
        /// <returns>Date Format</returns>
        public string? ExtractDateFormat()
        {
            // Same lookup as ExtractTimezone, for the DateFormat claim;
            // TimezoneHelperService.GetDateFormat replaces a null result with "MMM DD, YYYY".
            ClaimsIdentity? identity = _httpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;

            if (identity == null)
            {
                return null;
            }

            string? dateFormat = identity.Claims
                .Where(c => c.Type == "DateFormat")
                .Select(x => x.Value)
                .FirstOrDefault();

            return dateFormat;
        }

        /// <summary>
        /// Get Current User Time Format
        /// </summary>
        /// <returns>Time Format</returns>
        public string? ExtractTimeFormat()
        {
            // Same lookup for the TimeFormat claim; TimezoneHelperService.GetTimeFormat replaces a
            // null result with "h:mm tt".
            ClaimsIdentity? identity = _httpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;

            if (identity == null)
            {
                return null;
            }

            string? timeFormat = identity.Claims
                .Where(c => c.Type == "TimeFormat")
                .Select(x => x.Value)
                .FirstOrDefault();

            return timeFormat;
        }
        /// <summary>
        /// Any missing organization setting falls back to a fixed default, and a user without a
        /// role gets "User". The user id appears twice: once as the standard NameIdentifier and
        /// once as Uid, which ExtractUserId reads.
        /// </summary>
        public Claim[] GenerateClaims(User user, Organization? organization)
        {
            var timezone = organization?.TimeZone ?? "America/Los_Angeles";
            var dateFormat = organization?.DateFormat ?? "MMM DD, YYYY";
            var timeFormat = organization?.TimeFormat ?? "h:mm tt";
            var roles = user.UserRole?.Name ?? "User";

            // The reset date is taken as UTC and cut to midnight, or today's UTC date is used when
            // the user has none.
            DateTime resetDate = user.LastSessionResetDate.HasValue
                ? DateTime.SpecifyKind(user.LastSessionResetDate.Value, DateTimeKind.Utc).Date
                : DateTime.UtcNow.Date;

            // Round-trip "O" format on a UTC midnight value ends in T00:00:00.0000000Z.
            var resetDateString = resetDate.ToString("O", CultureInfo.InvariantCulture);

            // jti gets a fresh GUID on every call, so two tokens for the same user never carry the
            // same id.
            var Claims = new[]
            {
                new Claim("jti", Guid.NewGuid().ToString()),
                new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
                new Claim(ClaimTypes.Email, user.Email ?? string.Empty),
                new Claim("Uid", user.Id.ToString()),
                new Claim(ClaimTypes.Role, roles),
                new Claim("Timezone", timezone, ClaimValueTypes.String),
                new Claim("DateFormat", dateFormat, ClaimValueTypes.String),
                new Claim("TimeFormat", timeFormat, ClaimValueTypes.String),
                new Claim("SessionResetDateUtc", resetDateString, ClaimValueTypes.String)
            };

            return Claims;
        }




        /// <summary>
        /// Issues a 100-minute token for the user's active organization, which is loaded
        /// synchronously by id. If ActiveOrganizationId is null or matches no row, the claims use
        /// the defaults.
        /// </summary>
        public string GenerateToken(User user)
        {
            Organization? organization = null;

            if (user.ActiveOrganizationId != null)
            {
                    organization = _dbContext.Organizations
                        .FirstOrDefault(o => o.Id == user.ActiveOrganizationId.Value);
            }

            var claims = GenerateClaims(user, organization);
            // The key is the UTF-8 bytes of the configured secret. The ! only silences the null
            // warning, so a missing setting surfaces as an exception from GetBytes.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config["JwtToken:Token"]!));
            var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
            var token = new JwtSecurityToken(_config["Jwt:Issuer"], _config["Jwt:Audience"], claims,
                expires: DateTime.UtcNow.AddMinutes(100),
                signingCredentials: creds);
            return new JwtSecurityTokenHandler().WriteToken(token);
        }


        /// <summary>
        /// Same as the first overload, but the token expires validityInDays days from now; 0 or a
        /// negative value gives a token that is already at or past expiry.
        /// </summary>
        public string GenerateToken(User user, int validityInDays)
        {
            Organization? organization = null;

            if (user.ActiveOrganizationId != null)
            {
                organization = _dbContext.Organizations
                        .FirstOrDefault(o => o.Id == user.ActiveOrganizationId.Value);
            }

            var claims = GenerateClaims(user, organization);
            SymmetricSecurityKey key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config["JwtToken:Token"]!));
            SigningCredentials creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
            JwtSecurityToken token = new JwtSecurityToken(_config["Jwt:Issuer"], _config["Jwt:Audience"], claims,
                expires: DateTime.UtcNow.AddDays(validityInDays),
                signingCredentials: creds);
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        /// <summary>
        /// Uses the organization passed in instead of querying for it, with the same 100-minute
        /// lifetime. A null organization still yields the default timezone and formats through
        /// GenerateClaims.
        /// </summary>
        public string GenerateToken(User user, Organization organization)
        {
            var claims = GenerateClaims(user, organization);

            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config["JwtToken:Token"]!));
            var creds = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);

            var token = new JwtSecurityToken(
                issuer: _config["Jwt:Issuer"],
                audience: _config["Jwt:Audience"],
                claims: claims,
                expires: DateTime.UtcNow.AddMinutes(100),
                signingCredentials: creds
            );

            return new JwtSecurityTokenHandler().WriteToken(token);
        }

    }
}
