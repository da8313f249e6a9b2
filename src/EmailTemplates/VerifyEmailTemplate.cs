/*
 * Builds the HTML body of the email that asks a user to confirm an address. The page literal
 * carries a button whose link is assembled from baseUrl and token. The shared layout's head,
 * header and footer are substituted first, then the link parts and the organization values, and
 * the finished string is returned.
 */
using System;
using System.Net;

namespace e_signature_dotnet.EmailTemplates;

using e_signature_dotnet.src.EmailTemplates;

public static class VerifyEmailTemplate
{
    /// <summary>
    /// baseUrl should have no trailing slash. With baseUrl B and token T the link reads
    /// B/auth/verify-account?token=T, while B/ would give B//auth/verify-account.
    /// </summary>
    public static string GetTemplate(string baseUrl, string token, string orgName, string orgLogo)
    {
        // Your HTML template
        string htmlTemplate = @"<!DOCTYPE html>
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
          <div style=""text-align: center; margin-bottom: 20px; padding-top: 30px"">
            <!-- <h1 style=""color: #333; margin: 0 0 10px 0; font-size: 24px;"">2FA Disable Template</h1> -->
            <div style=""margin-bottom: 10px"">
              <img src=""https://assets.example/new-mail/review-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Verify Your Email
            </h2>
          </div>

          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              Please click the button below to verify your email and activate your
              account. <br />
              This link will expire in 7 days.
            </p>

            <a href=""{{baseUrl}}/auth/verify-account?token={{token}}"" class=""cta-button"" style=""font-size: 24px; text-decoration: none; margin: 15px 15px; padding: 10px"">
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
          </div>
      </div>
      <table width=""100%"" cellspacing=""0"" cellpadding=""0"">
        <tr>
          <td align=""right"">
            <img src=""https://assets.example/new-mail/shadow-icon.png"" alt="""" style=""display: block;"" />
          </td>
        </tr>
      </table>
      <!-- Footer Section -->
    </div>
    {{footer}}
  </body>
</html>
";

        // Replace placeholders with layout content
        htmlTemplate = htmlTemplate.Replace("{{head}}", _layout.head);
        // Layout goes in first, so placeholders inside its fragments are reached by the later
        // calls. {{orgName}} does not appear in this page's own literal, so its replacement only
        // matters for layout text.
        htmlTemplate = htmlTemplate.Replace("{{footer}}", _layout.footer);
        htmlTemplate = htmlTemplate.Replace("{{header}}", _layout.header);
        htmlTemplate = htmlTemplate.Replace("{{baseUrl}}", baseUrl);
        // The token lands directly after token=, so it must already be in query-string form.
        htmlTemplate = htmlTemplate.Replace("{{token}}", token);
        htmlTemplate = htmlTemplate.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
        htmlTemplate = htmlTemplate.Replace("{{orgLogo}}", orgLogo);

        // The seven-day expiry in the message is fixed text in the literal, not derived from any
        // argument.
        return htmlTemplate;
    }
}
