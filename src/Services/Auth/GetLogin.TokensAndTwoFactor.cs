/*
 * Issues signed JWTs, records logged-out tokens, activates accounts and runs a two-step email OTP
 * flow that turns the user's IsEmailAuth flag on or off. The user id comes from the request's
 * token via _jwtToken, and state lives on the User row through _context. A first call with an
 * empty OTP code generates a code, stores it with a Unix-seconds timestamp and emails it. A second
 * call with the same code checks it against the 60-second window, then clears the OTP fields.
 * Random codes and tokens come from RandomNumberGenerator, and the reset-date helper converts the
 * current day's local midnight to UTC.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Controllers;
using e_signature_dotnet.DTO.Auth;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.DTO.Auth;
using e_signature_dotnet.src.Utils.ConifgOptions;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.TokenClaims;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Storage.V1;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;

namespace e_signature_dotnet.src.Services.Auth
{
    public partial class GetLogin : ControllerBase, IGetLogin
    {
        /// <summary>
        /// Builds an HMAC-SHA256 signed token whose user id sits in both NameIdentifier and the
        /// custom "Uid" claim; GetUserIdFromToken reads only "Uid". A missing email becomes an
        /// empty claim, and user.UserRole must be loaded or reading its Name throws.
        /// </summary>
        private string CreateToken(User user, bool isRememberMe)
        {
            var claims = new List<Claim>
            {
                new(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()),
                new(ClaimTypes.NameIdentifier, user.Id.ToString()),
                new(ClaimTypes.Email, user.Email ?? string.Empty),
                new("Uid", user.Id.ToString()),
                new(ClaimTypes.Role, user.UserRole.Name)
            };

            // The signing key is the UTF-8 bytes of the "JwtToken:Token" configuration value, so
            // validation elsewhere must use the same bytes.
            var key = new SymmetricSecurityKey(
                Encoding.UTF8.GetBytes(_configuration.GetSection("JwtToken:Token").Value));

            var cred = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
            JwtSecurityToken token = null;
            // Either branch yields a token that expires one day after creation, measured in UTC.
            if (isRememberMe)
            {
                token = new JwtSecurityToken(
                    claims: claims,
                    expires: DateTime.UtcNow.AddDays(1),
                    signingCredentials: cred
                );
            }
            else
            {
                token = new JwtSecurityToken(
                    claims: claims,
                    expires: DateTime.UtcNow.AddDays(1),
                    signingCredentials: cred
                );
            }

            var jwt = new JwtSecurityTokenHandler().WriteToken(token);
            return jwt;
        }

        /// <summary>
        /// Reads the Name of a [Display] attribute on the enum member, falling back to ToString();
        /// for example a member declared [Display(Name = "On Hold")] OnHold returns "On Hold",
        /// while an unannotated member returns its own name. The value must match a declared member
        /// name, because First() throws on an empty member list.
        /// </summary>
        public static string GetDisplayName(Enum enumValue)
        {
            return enumValue.GetType()
                .GetMember(enumValue.ToString())
                .First()
                .GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), false)
                .Cast<System.ComponentModel.DataAnnotations.DisplayAttribute>()
                .FirstOrDefault()?.Name ?? enumValue.ToString();
        }



        /// <summary>
        /// Adds the raw token string to BlacklistedTokens with its "Uid" claim and a UTC timestamp,
        /// saving synchronously before returning 200.
        /// </summary>
        public IActionResult Logout(string token)
        {
            // Invalidate the token by storing it in the blacklist
            var userId = GetUserIdFromToken(token);
            var blacklistedToken = new e_signature_dotnet.src.Models.BlacklistedToken
            {
                TokenId = token,
                BlacklistDate = DateTime.UtcNow,
                UserId = userId
            };
            _context.BlacklistedTokens.Add(blacklistedToken);
            _context.SaveChanges();
            return Ok(new Response<string>("Logged out successfully"));
        }

        /// <summary>
        /// ReadJwtToken only parses the payload and does not check the signature or expiry; it
        /// throws on a malformed string, and the result is null when no "Uid" claim exists.
        /// </summary>
        private string GetUserIdFromToken(string token)
        {
            JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
            JwtSecurityToken jsonToken = handler.ReadJwtToken(token);

            // Access the claims in the token payload
            string userId = jsonToken.Claims.FirstOrDefault(c => c.Type == "Uid")?.Value;
            return userId;
        }

        /// <summary>
        /// Moves the caller's account to Active unless it is Suspended or Blocked. Any other
        /// status, including Active, is overwritten and saved.
        /// </summary>
        public async Task<ResponseType> VerifyAccount()
        {
            var userId = _jwtToken.ExtractUserId();
            User user = await _context.Users.FindAsync(userId);
      
            if (user == null)
            {
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status404NotFound,
                    Message = "User not found."
                };
            }

            // Returns 409 and puts the status name into the message, so Suspended and Blocked
            // accounts are left unchanged.
            if (user.Status == UserStatus.Suspended || user.Status == UserStatus.Blocked)
            {
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status409Conflict,
                    Message = $"Your account has been {user.Status}. Please contact at support@signing-desk.example."
                };
            }

            user.Status = UserStatus.Active;
            // UpdatedAd takes server-local time, not UTC.
            user.UpdatedAd = DateTime.Now;
            _context.Users.Update(user);
            await _context.SaveChangesAsync();


            return new ResponseType
            {
                StatusCode = StatusCodes.Status200OK,
                Message = "User activated successfully."
            };
        }

        /// <summary>
        /// Enables email two-factor in two calls. An empty OTPCode sends a code; a matching code
        /// within 60 seconds sets IsEmailAuth. Only the empty string requests a new code, so a null
        /// OTPCode goes to the matching branch.
        /// </summary>
        public async Task<ResponseType> TwoFactorAuthentication(TwoFactorAuthDto data)
        {
            try
            {
                var userId = _jwtToken.ExtractUserId();
                var user = await _context.Users.FindAsync(userId);
                var activeOrganization = await _context.Organizations.Where(query => query.Id == user.ActiveOrganizationId).FirstOrDefaultAsync();

                // The organization logo is copied to the public bucket under the same object name
                // on every call, including verification calls, and the returned path is what the
                // email template receives.
                var logo = activeOrganization?.Logo;
                if (!string.IsNullOrEmpty(logo))
                {
                    var clonedObject = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", logo, logo);
                    logo = clonedObject.FilePath;
                }


                if (user != null && data.OTPCode == string.Empty)
                {
                    string otpCode = GenerateOtpCode();
                    var orgName = activeOrganization?.Name;
                    user.OtpCode = otpCode;
                    // Stores generation time in Unix seconds, which IsOtpCodeValid compares
                    // against.
                    user.OtpGeneratedTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    await _context.SaveChangesAsync();
                    var subject = "Enable Two Factor Authentication";
                    var body = EmailTemplates._2FAEnableTemplate.GetTemplate(otpCode, orgName, logo);

                    // The send task is not awaited, so the 200 response is returned without
                    // waiting for delivery.
                    _forgetPassword.SendEmailAsync(user.Email, subject, body);

                    return new ResponseType
                    {
                        StatusCode = StatusCodes.Status200OK,
                        Message = "An OTP has been sent to your email address. Please check your inbox to proceed",
                        Data = data
                    };
                }

                //when OTP coe is generated
                if (user.OtpCode != string.Empty && user.OtpCode == data.OTPCode)
                {
                    if (!IsOtpCodeValid(user))
                    {
                        return new ResponseType
                        {
                            StatusCode = StatusCodes.Status400BadRequest,
                            Message = "OTP code has been expired",
                            Data = new { }
                        };
                    }

                    // Clearing the code, TempToken and timestamp makes the code single-use;
                    // repeating it after this falls through to the invalid-code response.
                    user.OtpCode = string.Empty;
                    user.TempToken = string.Empty;
                    user.OtpGeneratedTimestamp = null;
                    user.IsEmailAuth = true;
                    _context.Update(user);
                    _context.SaveChanges();
                    return new ResponseType
                    {
                        StatusCode = StatusCodes.Status200OK,
                        Message = "Email has been authenticated.",
                        Data = data
                    };
                }


                return new ResponseType
                {
                    StatusCode = StatusCodes.Status400BadRequest,
                    Message = "Invalid OTP code, please provide a valid code.",
                    Data = new { }
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Mirrors TwoFactorAuthentication with the disable template. It returns 409 for an expired
        /// code and 404 for a mismatch, and sets IsEmailAuth to false on success.
        /// </summary>
        public async Task<ResponseType> DisableTwoFactorAuth(TwoFactorAuthDto dto)
        {
            try
            {
                var userId = _jwtToken.ExtractUserId();

                var user = await _context.Users.FindAsync(userId);
                var activeOrganization = await _context.Organizations.Where(query => query.Id == user.ActiveOrganizationId).FirstOrDefaultAsync();
                string orgLogo = activeOrganization?.Logo;
                if (!string.IsNullOrEmpty(orgLogo))
                {
                    var clonedObject = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", orgLogo, orgLogo);
                    orgLogo = clonedObject.FilePath;
                }

                if (user != null && dto.OTPCode == string.Empty)
                {
                    string otpCode = GenerateOtpCode();
                    var orgName = activeOrganization?.Name;
                    user.OtpCode = otpCode;
                    user.OtpGeneratedTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    await _context.SaveChangesAsync();
                    var subject = "Disable Two Factor Authentication";
                    var body = EmailTemplates._2FADisableTemplate.GetTemplate(otpCode, orgName, orgLogo);
                    _forgetPassword.SendEmailAsync(user.Email, subject, body);
                    
                    return new ResponseType
                    {
                        StatusCode = StatusCodes.Status200OK,
                        Message = "An OTP has been sent to your email address. Please check your inbox to proceed.",
                        Data = dto
                    };
                }

                if (user.OtpCode != string.Empty && user.OtpCode == dto.OTPCode)
                {
                    if (!IsOtpCodeValid(user))
                    {
                        return new ResponseType
                        {
                            StatusCode = StatusCodes.Status409Conflict,
                            Message = "OTP code has been expired."
                        };
                    }

                    // Clears every OTP field, as in the enable flow, so the code cannot be
                    // replayed.
                    user.OtpCode = string.Empty;
                    user.TempToken = string.Empty;
                    user.OtpGeneratedTimestamp = null;
                    user.IsEmailAuth = false;
                    _context.Users.Update(user);
                    await _context.SaveChangesAsync();
                    return new ResponseType
                    {
                        StatusCode = StatusCodes.Status200OK,
                        Message = "Two factor auth has been disabled"
                    };
                }

                return new ResponseType
                {
                    StatusCode = StatusCodes.Status404NotFound,
                    Message = "Invalid OTP code, please provide a valid code."
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex.Message
                };
            }
        }


        /// <summary>
        /// Draws each of the length characters independently and uniformly from a 70-symbol
        /// alphabet of letters, digits and punctuation, using the cryptographic
        /// RandomNumberGenerator.
        /// </summary>
        private string GenerateRandomToken(int length = 32)
        {
            // Generate a random token of specified length
            var token = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789!@#$%^&*",
                length).Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
            return token;
        }

        /// <summary>
        /// Returns six decimal digits as a string, so leading zeros survive; for example "004217"
        /// stays six characters, and the stored value is compared by string equality.
        /// </summary>
        private string GenerateOtpCode(int length = 6)
        {
            // Generate a random token of specified length
            var token = new string(Enumerable.Repeat("0123456789",
                length).Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
            return token;
        }


        // Sets LastSessionResetDate to the start of the current day in the user's timezone
        private async Task SetLastSessionResetDateAsync(User user)
        {
            // Timezone choice: the active organization's zone if it is in the loaded Organizations
            // list and has a zone. With no active id, the first organization's zone is used;
            // otherwise the default stays. An active id with no matching or zoneless organization
            // keeps the default rather than trying the first organization.
            try
            {
                // Determine user's timezone
                string timeZone = "America/Los_Angeles"; // Default timezone
                
                // Get timezone from organization if active
                if (user.ActiveOrganizationId.HasValue)
                {
                    var activeOrg = user.Organizations?.FirstOrDefault(o => o.Id == user.ActiveOrganizationId.Value);
                    if (activeOrg != null && !string.IsNullOrEmpty(activeOrg.TimeZone))
                    {
                        timeZone = activeOrg.TimeZone;
                    }
                }
                else if (user.Organizations != null && user.Organizations.Any())
                {
                    var firstOrg = user.Organizations.FirstOrDefault();
                    if (firstOrg != null && !string.IsNullOrEmpty(firstOrg.TimeZone))
                    {
                        timeZone = firstOrg.TimeZone;
                    }
                }

                // Get current time in user's timezone
                var utcNow = DateTime.UtcNow;
                var localNow = _timezoneHelper.ConvertToLocalTime(utcNow, timeZone);
                
                // Set to start of day in user's timezone, then convert back to UTC for storage
                var startOfDayLocal = new DateTime(localNow.Year, localNow.Month, localNow.Day, 0, 0, 0, DateTimeKind.Unspecified);
                // Local midnight is converted back to UTC and then truncated to a date. For a zone
                // at UTC-7, 00:00 local becomes 07:00 UTC on the same date. For a zone at UTC+5,
                // it becomes 19:00 UTC the previous day, so the stored date is one day earlier.
                var startOfDayUtc = _timezoneHelper.ConvertToUtc(startOfDayLocal, timeZone);
                
                // Store as UTC date only
                user.LastSessionResetDate = startOfDayUtc.Date;
            }
            catch (Exception)
            {
                // Fallback to UTC if timezone handling fails
                user.LastSessionResetDate = DateTime.UtcNow.Date;
            }
        }

        /// <summary>
        /// Valid while at most 60 seconds have passed. A code generated at 1000 passes at 1060 and
        /// fails at 1061. A null timestamp makes the lifted difference null, and the comparison
        /// then returns false.
        /// </summary>
        private bool IsOtpCodeValid(User user)
        {
            if (user.OtpCode ==null) return false;
            var currentTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var timeDifference = currentTimestamp - user.OtpGeneratedTimestamp;
            var timeDifferenceInSeconds = 60;
            return timeDifference <= timeDifferenceInSeconds;
        }
    }
}
