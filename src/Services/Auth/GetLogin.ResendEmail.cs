/*
 * Resends the account verification email for the user whose email is given, reporting the outcome
 * as a dynamic object with a StatusCode and a message. It finds the user and issues a one-day JWT.
 * It then collects the front-end URL and the name and logo of the user's active organization, and
 * builds the body from the verification template. The mail sender's true or false result picks 200
 * or 409, and any exception becomes 500.
 */
using AutoMapper;
using e_signature_dotnet.Configurations;
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.DTO.Auth;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.Auth;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.src.Utils.JwtUtils;
using e_signature_dotnet.Utils;
using Hangfire;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Dynamic;

namespace e_signature_dotnet.src.Services.Auth
{
    public partial class GetLogin : ControllerBase, IGetLogin
    {
        // RESEND VERIFICATION EMAIL
        public async Task<ExpandoObject> ResendEmail(ResendEmailDto resendEmailDto)
        {
            dynamic res = new ExpandoObject();
            try
            {
                // UserRole is loaded with the user; if several users share the email, the first
                // row returned is used.
                var user = await _context.Users.Include(user => user.UserRole).Where(user => user.Email == resendEmailDto.Email).FirstOrDefaultAsync();
                if (user == null)
                {
                    res.StatusCode = 404;
                    res.message = $"No user found against \"{resendEmailDto.Email}\"";
                    return res;
                }

                var jwtToken = _jwtToken.GenerateToken(user, (int)JwtTokenExpirationTimeEnum.ONE_DAY);

                // A missing setting becomes an empty string, so the template still gets a non-null
                // base URL.
                var frontEndURL = _configuration["FrontEndURL:URL"] ?? "";

                // With no active organization found, both the name and the logo fall back to empty
                // strings.
                var organization = await _context.Organizations.Where(query => query.Id == user.ActiveOrganizationId).FirstOrDefaultAsync();

                var organizationName = organization != null ? organization.Name : "";

                var organizationLogo = organization?.Logo ?? "";

                if (!string.IsNullOrEmpty(organizationLogo))
                {
                    // The logo is copied under the same object path, and the copy's FilePath
                    // replaces the stored path in the email.
                    var copiedFromResult = await _googleStorage.CopyToPublicBucketAsync(_options.GoogleCloudStorageBucketName ?? "", organizationLogo, organizationLogo);
                    organizationLogo = copiedFromResult.FilePath;
                }

                var emailBody = VerifyEmailTemplate.GetTemplate(frontEndURL, jwtToken, organizationName, organizationLogo);

                var emailResult = await _mailSender.SendEmail(user.Email, "Welcome to EzSignDocu", emailBody);

                // A false result from the mail sender is reported as 409.
                if (!emailResult)
                {
                    res.StatusCode = 409;
                    res.message = "Failed to send email. Please try again.";
                    return res;
                }
                else
                {
                    res.StatusCode = 200;
                    res.message = $"Email sent successfully on \"{user.Email}\"";
                    return res;
                }
            }
            catch (Exception ex)
            {
                // Failures in the lookup, the storage copy or the sending all land here.
                res.StatusCode = 500;
                res.message = ex.Message;
                return res;
            }
        }
    }
}
