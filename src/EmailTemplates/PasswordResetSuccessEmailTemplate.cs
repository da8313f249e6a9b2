/*
 * Renders the confirmation email sent after a password reset. The body literal is wrapped in the
 * head, header and footer from _layout, and its single button points at the login page under the
 * caller's base address.
 */
using System;
using System.Net;
using e_signature_dotnet.src.EmailTemplates;

namespace e_signature_dotnet.EmailTemplates
{
    public static class PasswordResetSuccessEmailTemplate
    {
        /// <summary>
        /// baseUrl is placed directly in front of /auth/login without encoding. A base ending in a
        /// slash therefore yields a doubled slash, and an empty base gives the relative link
        /// /auth/login.
        /// </summary>
        public static string GetTemplate(string orgName, string baseUrl, string orgLogo)
        {
            string template = @"<!DOCTYPE html>
<html>
  {{head}}
  <body style=""background-color: #f5f6fb; margin: 0; padding: 20px"">
    {{header}}
  
    <div class=""main-container""
      style=""
        max-width: 650px;
        margin: 0 auto;
        background-color: white;
        position: relative;
        border-radius: 8px;
      ""
    >
      <div style=""padding: 0 15px;"">
          <div style=""text-align: center; margin-bottom: 10px; padding-top: 30px"">
            <!-- <h1 style=""color: #333; margin: 0 0 10px 0; font-size: 24px;"">2FA Disable Template</h1> -->
            <div style=""margin-bottom: 10px"">
              <img src=""https://storage.googleapis.com/ez-signdocu-public-bucket/new-mail/reset-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Password Reset Successfully
            </h2>
          </div>

          <!-- OTP Section -->
          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
                Please note that your password has been successfully reset.
            </p>
            <a href=""{{baseUrl}}/auth/login"" class=""cta-button"" style=""font-size: 24px; text-decoration: none; margin: 15px 15px; padding: 10px"">
              <span
                style=""
                  border-radius: 30px;
                  cursor: pointer;
                  background-color: #6179f2;
                  color: white;
                  font-size: 15px;
                  font-weight: 600;
                  padding: 15px;
                ""
              >
                Log in to Your Account
              </span>
            </a>
          </div>
      </div>
      <table width=""100%"" cellspacing=""0"" cellpadding=""0"">
        <tr>
          <td align=""right"">
            <img src=""https://storage.googleapis.com/ez-signdocu-public-bucket/new-mail/shadow-icon.png"" alt="""" style=""display: block;"" />
          </td>
        </tr>
      </table>
      <!-- Footer Section -->
    </div>
    {{footer}}
  </body>
</html>
";
            template = template.Replace("{{head}}", _layout.head);
            template = template.Replace("{{footer}}", _layout.footer);
            // The layout fragments go in first so any {{orgName}} or {{orgLogo}} tokens they may
            // carry are filled by the next lines. The body literal has neither token, but it does
            // hold {{baseUrl}} in the button's href.
            template = template.Replace("{{header}}", _layout.header);
            template = template.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
            template = template.Replace("{{baseUrl}}", baseUrl);
            // orgLogo goes in unchanged, unlike orgName, which is HTML-encoded two lines above.
            template = template.Replace("{{orgLogo}}", orgLogo);
            return template;
        }
    }
}
