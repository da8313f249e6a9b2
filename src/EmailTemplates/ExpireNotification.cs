/*
 * Builds the HTML body of an email telling a user that their verification link has expired and
 * offering a button to request a new one. The static method fills a page skeleton with the shared
 * layout strings from _layout, then with the button URL and organization values.
 */
using System.Net;

namespace e_signature_dotnet.src.EmailTemplates
{
    public static class ExpireNotification
    {
        /// <summary>
        /// baseUrl becomes the button's href as given. orgName is HTML-encoded, while baseUrl,
        /// token and orgLogo are inserted verbatim.
        /// </summary>
        public static string GetTemplate(string baseUrl, string token, string orgName, string orgLogo)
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
          <div style=""text-align: center; margin-bottom: 20px; padding-top: 30px;"">
            <!-- <h1 style=""color: #333; margin: 0 0 10px 0; font-size: 24px;"">2FA Disable Template</h1> -->
            <div style=""margin-bottom: 10px"">
              <img src=""https://cdn.mail-assets.example/new-mail/expired-mail-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Expired Email Verification
            </h2>
          </div>

          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              Sorry, your email verification link has expired.
            </p>

            <a href=""{{baseUrl}}"" class=""cta-button"" style=""font-size: 24px; text-decoration: none; margin: 15px 15px; padding: 10px"">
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
                Click here to receive a new email verification link
              </span>
            </a>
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
</html>
";
            // Layout fragments are spliced in before the value tokens, so any tokens they contain
            // are filled by the replacements that follow.
            template = template.Replace("{{head}}", _layout.head);
            template = template.Replace("{{footer}}", _layout.footer);
            template = template.Replace("{{header}}", _layout.header);
            // The button link is exactly baseUrl; nothing is appended to it here.
            template = template.Replace("{{baseUrl}}", baseUrl);
            // Any {{token}} text present after the layout is merged receives the token string
            // without encoding.
            template = template.Replace("{{token}}", token);
            // Encoding stops an organization name like "A & B" from being parsed as markup; it
            // becomes "A &amp; B".
            template = template.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
            template = template.Replace("{{orgLogo}}", orgLogo);
            return template;
        }

    }
}
