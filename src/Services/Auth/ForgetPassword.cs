/*
 * Handles both halves of a password reset. ForgotPass finds the account by e-mail and mails it a
 * link that carries a JWT from ForgetPasswordToken, branded with the active organization's name
 * and logo. GetReset takes the user id from the request's token and stores a BCrypt hash of the
 * new password once both entries match. The class extends ControllerBase to build its
 * IActionResult replies.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Auth;
using e_signature_dotnet.src.EmailTemplates;
using e_signature_dotnet.src.Utils.ConifgOptions;
using e_signature_dotnet.src.Utils.GoogleStorage;
using e_signature_dotnet.Utils;
using e_signature_dotnet.Utils.Mails;
using e_signature_dotnet.Utils.TokenClaims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace e_signature_dotnet.src.Services.Auth
{
    public class ForgetPassword : ControllerBase, IForgetPassword
    {
        private readonly DatabaseContext _context;
        private readonly IJwtToken _jwtToken;
        private readonly IMailSender _mailSender;
        private readonly IGoogleStorage _googleStorage;
        private readonly GCSConfigOptions _options;

        public ForgetPassword(DatabaseContext context, IJwtToken jwtToken, IMailSender mailSender, IGoogleStorage googleStorage, IOptions<GCSConfigOptions> options)
        {
            _context = context;
            _jwtToken = jwtToken;
            _mailSender = mailSender;
            _googleStorage = googleStorage;
            _options = options.Value;
        }

        /// <summary>
        /// Mails the link {baseUrl}/{resetPasswordUrl}?token=... to the account with this address.
        /// </summary>
        public async Task<IActionResult> ForgotPass(string email, string resetPasswordUrl, string baseUrl)
        {
            // Takes the first account whose Email equals the given address; if there is none, the
            // reply is a 404.
            var user = await _context.Users.Where(u => u.Email == email).FirstOrDefaultAsync();
            if (user == null)
            {
                return NotFound(new ResponseType { StatusCode = 404, Message = $"No user found against \"{email}\"" });
            }

            // With no active organization, the name and logo fall back to empty strings.
            var organization = await _context.Organizations.Where(query => query.Id == user.ActiveOrganizationId).FirstOrDefaultAsync();
            var orgName = organization?.Name ?? "";
            var orgLogo = organization?.Logo ?? "";
            if (!string.IsNullOrEmpty(orgLogo))
            {
                // The logo is copied to the public bucket under the same path, and the copy's
                // FilePath is what the mail uses.
                var copyResponse = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", orgLogo, orgLogo);
                orgLogo = copyResponse.FilePath;
            }

            // For example, base B and path "reset" give B/reset?token=<jwt>.
            var resetUrl = $"{baseUrl}/{resetPasswordUrl}?token={ForgetPasswordToken(user)}";
            await SendEmailAsync(user.Email, "Reset your password", FogetPasswordTemplate.GetTemplate(resetUrl, orgName, orgLogo));

            return Ok(new ResponseType { StatusCode = 200, Message = "A password reset link has been sent to your email address." });
        }

        /// <summary>
        /// Sets the password of the account the reset token (the request's bearer token) names.
        /// </summary>
        public async Task<IActionResult> GetReset(ResetPasswordDto resetPasswordDto)
        {
            // A mismatch is rejected before any lookup or hashing.
            if (resetPasswordDto.Password != resetPasswordDto.ConfirmPassword)
            {
                return Conflict(new ResponseType { StatusCode = 409, Message = "Password mismatch, The password and confirmation password doesn't match." });
            }

            // The user id comes from the request's token, never from the DTO.
            var user = await _context.Users.FindAsync(_jwtToken.ExtractUserId());
            if (user == null)
            {
                return NotFound(new ResponseType { StatusCode = 404, Message = "User not found." });
            }

            // BCrypt.HashPassword salts every hash, so the stored value differs even when the same
            // password is set again.
            user.Password = BCrypt.Net.BCrypt.HashPassword(resetPasswordDto.Password);
            await _context.SaveChangesAsync();

            return Ok(new ResponseType { StatusCode = 200, Message = "Your password has been reset successfully." });
        }

        // The link lives 24 hours, as the mail says.
        public string ForgetPasswordToken(User user)
        {
            return _jwtToken.GenerateToken(user, 1);
        }

        public async Task SendEmailAsync(string email, string subject, string message)
        {
            // Thin wrapper over the mail sender's three-argument SendEmail.
            await _mailSender.SendEmail(email, subject, message);
        }
    }
}
