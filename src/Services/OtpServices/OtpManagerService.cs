/*
 * Runs the OTP flow for the signed-in user. Each public method reads the user id from the JWT
 * token and loads that user from the database. It answers with a ResponseType carrying an
 * HTTP-style status code and message instead of throwing. Sending asks the OTP code service to
 * create and store a code that lives for one minute, then emails it with a subject and body chosen
 * by OTP type. Verifying passes the submitted code to the same service, which consumes it on
 * success. Marking MFA as verified only stamps the user's last MFA time.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.Utils.TokenClaims;
using e_signature_dotnet.Utils;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.src.DTO.Otp;
using e_signature_dotnet.src.EmailTemplates;
using e_signature_dotnet.src.Services.Common;

namespace e_signature_dotnet.src.Services.OtpServices
{
    public class OtpManagerService : IOtpManagerService
    {
        private readonly DatabaseContext _context;
        /// <summary>
        /// Every public method takes the user id from here before it touches the database.
        /// </summary>
        private readonly IJwtToken _jwtToken;
        private readonly IOtpCodeService _otpCodeService;
        private readonly IMailSender _mailSender;
        private readonly ExtractParentService _extractParent;

        public OtpManagerService(DatabaseContext context, IJwtToken jwtToken, IOtpCodeService otpCodeService, IMailSender mailSender, ExtractParentService extractParent)
        {
            _context = context;
            _jwtToken = jwtToken;
            _otpCodeService = otpCodeService;
            _mailSender = mailSender;
            _extractParent = extractParent;
        }

        /// <summary>
        /// Sends an OTP code to the user based on the specified OTP type and target.
        /// </summary>
        /// <param name="request">The <see cref="SendOtpRequest"/> containing OTP details.</param>
        /// <returns>A response indicating whether the OTP was sent successfully.</returns>
        public async Task<ResponseType> SendOtpAsync(SendOtpRequest request)
        {
            // Any exception from the token, database, OTP service or mail sender becomes the 500
            // response below, so callers always receive a ResponseType.
            try
            {
                var userId = _jwtToken.ExtractUserId();

                var user = await _context.Users.Where(query => query.Id == userId).FirstOrDefaultAsync();
                // A user id from the token with no matching row is reported as 401, the same as
                // having no session at all.
                if (user == null)
                {
                    return new ResponseType()
                    {
                        StatusCode = 401,
                        Message = "There is no active user session found. Please log in to continue."
                    };
                }

                var parentId = await _extractParent.GetParentIdAsync(userId);
                // GenerateAsync has already saved the new code, which expires one minute after
                // that service reads the clock.
                var otpCode = await _otpCodeService.GenerateAsync(userId, request.TargetType, request.OtpType, TimeSpan.FromMinutes(1));
                otpCode.UpdatedAt = DateTime.UtcNow;

                // A second save is needed because UpdatedAt was set after GenerateAsync had
                // already saved the code.
                await _context.SaveChangesAsync();
                var messageBody = GetEmailTemplate(otpCode.Code, request.OtpType);
                var messageSubject = GetEmailSubject(request.OtpType);
                // The email is sent only after the code is stored. If sending throws, the saved
                // code stays valid for its minute but the caller gets a 500.
                await _mailSender.SendEmail(user.Email, messageSubject, messageBody);
                return new ResponseType()
                {
                    StatusCode = 200,
                    Message = "An OTP code has been sent to your email address"
                };
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred because for database failures it
                // usually holds the provider's actual error instead of the wrapper's generic text.
                return new ResponseType()
                {
                    StatusCode = 500,
                    Message = ex.InnerException?.Message ?? ex.Message
                };
            }
        }

        /// <summary>
        /// Verifies the OTP code submitted by the user to confirm their identity.
        /// </summary>
        /// <param name="request">The <see cref="VerifyOtpRequest"/> containing the OTP code.</param>
        /// <returns>A response indicating whether the OTP was verified successfully.</returns>
        public async Task<ResponseType> VerifyOtpAsync(VerifyOtpRequest request)
        {
            try
            {
                var userId = _jwtToken.ExtractUserId();

                var user = await _context.Users.Where(query => query.Id == userId).FirstOrDefaultAsync();
                if (user == null)
                {
                    return new ResponseType()
                    {
                        StatusCode = 401,
                        Message = "There is no active user session found. Please log in to continue."
                    };
                }

                var parentId = await _extractParent.GetParentIdAsync(userId);
                // On success the OTP service marks the newest matching unused code as used, so the
                // same code cannot pass twice. Expired or used codes, or codes of another type,
                // target or user, all give false here.
                var verifyOtp = await _otpCodeService.VerifyAsync(userId, request.TargetType, request.OtpType, request.OtpCode);
                if (!verifyOtp)
                {
                    return new ResponseType
                    {
                        StatusCode = 400,
                        Message = "The provided OTP code is invalid!"
                    };
                }
                // Success here is 202, unlike the 200 returned by the send and MFA-marking
                // methods.
                return new ResponseType()
                {
                    StatusCode = 202,
                    Message = "OTP code has been verified successfully!"
                };
            }
            catch (Exception ex)
            {
                return new ResponseType()
                {
                    StatusCode = 500,
                    Message = ex.InnerException?.Message ?? ex.Message
                };
            }
        }

        /// <summary>
        /// Generates the appropriate email template for the given OTP.
        /// </summary>
        private string GetEmailTemplate(string otpCode, OtpType otpType)
        {
            // Both arms return the MFA template, so every OTP type gets the same email body.
            return otpType switch
            {
                OtpType.MFAOTP => MfaOtpTemplate.GetTemplate(otpCode),
                _ => MfaOtpTemplate.GetTemplate(otpCode)
            };
        }

        /// <summary>
        /// Returns the appropriate email subject based on the OTP type.
        /// </summary>
        private string GetEmailSubject(OtpType otpType)
        {
            // Only MFAOTP gets its own subject; any other type falls back to the generic one.
            return otpType switch
            {
                OtpType.MFAOTP => "MFA Verification Code",
                _ => "OTP Verification Code"
            };
        }
        /// <summary>
        /// Takes no code and checks none, so the caller decides when MFA counts as verified; this
        /// only records the moment.
        /// </summary>
        public async Task<ResponseType> MarkMfaVerifiedAsync()
        {
            try
            {
                var userId = _jwtToken.ExtractUserId();

                var user = await _context.Users.Where(query => query.Id == userId).FirstOrDefaultAsync();
                if (user == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 401,
                        Message = "There is no active user session found. Please log in to continue."
                    };
                }

                // UTC, like the OTP expiry times, so comparing these stamps needs no time-zone
                // conversion.
                user.LastMfaVerifiedAt = DateTime.UtcNow;
                await _context.SaveChangesAsync();

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "MFA verification marked as complete."
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.InnerException?.Message ?? ex.Message
                };
            }
        }
    }
}
