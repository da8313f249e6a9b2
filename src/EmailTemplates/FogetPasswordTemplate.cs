/*
 * Builds the HTML body of a password reset email. GetTemplate merges the shared head, header and
 * footer from _layout into a fixed page, then sets the reset button's link and the organization
 * values. The page also carries fixed wording about a 24-hour expiry and password advice; that
 * text is constant and does not depend on any argument.
 */
using System.Net;

namespace e_signature_dotnet.src.EmailTemplates
{
    public class FogetPasswordTemplate
    {
        /// <summary>
        /// resetPasswordUrl is the complete link for the button and is inserted without encoding.
        /// orgName is the only HTML-encoded value, and orgLogo goes in as given.
        /// </summary>
        public static string GetTemplate(string resetPasswordUrl, string orgName, string orgLogo)
        {
            // The button's token is {{url}}, a name that does not match the parameter, so a change
            // on either side must be mirrored on the other. The expiry period exists here only as
            // literal wording; nothing in this method enforces it.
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
          <div style=""text-align: center; margin-bottom: 10px"">
            <!-- <h1 style=""color: #333; margin: 0 0 10px 0; font-size: 24px;"">2FA Disable Template</h1> -->
            <div style=""margin-bottom: 10px"">
              <img src=""https://cdn.mail-assets.example/new-mail/reset-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Password Reset
            </h2>
          </div>

          <!-- OTP Section -->
          <div style=""text-align: center; margin-bottom: 30px; padding-top: 30px;"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              To reset your password, click the button below:
            </p>
            <a href=""{{url}}"" class=""cta-button"" style=""font-size: 24px; text-decoration: none; margin: 15px 15px; padding: 10px"">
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
                Verify Email
              </span>
            </a>
            <div style="" border-bottom: 1px solid rgba(114, 113, 120, 0.5)"">
              <p style=""color: #151529; font-size: 15px"">
                This link will expire in 24 hours. If you don’t reset your password
                <br />
                within 24 hours, you’ll need to request a new password reset.
              </p>
            </div>
            <div
              style=""
                display: flex;
                flex-direction: column;
                gap: 1rem;
                padding-top: 15px;
              ""
            >
              <span style=""padding: 0 10px; font-size: 15px; color: #151529""
                >If you didn’t request a password reset, you can ignore this email.
                However, you may want to consult with your IT administrator to
                ensure your email account is secure to prevent unauthorized
                access.</span
              >
              <span style=""font-size: 12px; color: #14121e; opacity: 0.6""
                >Password security tips: Longer passwords are more secure. Make
                your password unique to our system by avoiding passwords you have
                used elsewhere. Using a combination of uppercase letters, lowercase
                letters, numbers, and symbols will strengthen your password.</span
              >
            </div>
          </div>
      </div>
      <table width=""100%"" cellspacing=""0"" cellpadding=""0"">
        <tr>
          <td align=""right"">
            <img src=""https://cdn.mail-assets.example/new-mail/shadow-icon.png"" alt="""" style=""display: block;"" />
          </td>
        </tr>
      </table>
      <!-- Footer Section -->
    </div>
    {{footer}}
  </body>
</html>";
            // Shared layout strings are inserted first, so that organization name or logo tokens
            // inside them are reached by the later replacements.
            template = template.Replace("{{head}}", _layout.head);
            template = template.Replace("{{footer}}", _layout.footer);
            template = template.Replace("{{header}}", _layout.header);
            // Every {{url}} occurrence receives the same link; the page body contains one, on the
            // button.
            template = template.Replace("{{url}}", resetPasswordUrl);
            template = template.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
            // The logo value is inserted verbatim, so it must already be in the form the layout
            // markup expects.
            template = template.Replace("{{orgLogo}}", orgLogo);


            return template;
        }

    }
}
