/*
 * Builds the HTML body of an email announcing a new chat message on a document. The method copies
 * the page skeleton and splices in the shared head, header and footer strings from _layout. It
 * then fills the sender name, document name, chat link and organization values by plain string
 * replacement. Calls are independent of one another.
 */
using System.Net;

namespace e_signature_dotnet.src.EmailTemplates
{
    public class ChatNotificationTemplate
    {
        /// <summary>
        /// assigneeName appears in the body text as the sender of the message. Text values are
        /// HTML-encoded; the URL and logo values are inserted verbatim.
        /// </summary>
        public static string GetTemplate(string userName, string assigneeName, string documentName, string openChatUrl, string orgName, string orgLogo)
        {
            // Tokens use double braces and are matched exactly, so a token renamed in this literal
            // must also be renamed in the Replace calls below.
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
          <div style=""text-align: center; margin-bottom: 30px; padding-top: 30px;"">
            <div style=""margin-bottom: 10px"">
              <img src=""https://cdn.mail-assets.example/new-mail/new-message.png"" alt="""" />
            </div>
            <h2 style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600"">
              New Message
            </h2>
          </div>

          <!-- OTP Section -->
          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              You received a new chat message from “{{assigneeName}}” regarding your <br />
              document “{{documentName}}”.
            </p>

            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">{{isPassword}}</p>

            <a href=""{{openChatUrl}}"" class=""cta-button"" style=""font-size: 24px; text-decoration: none; margin: 15px 15px; padding: 10px"">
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
                >Open Chat</span
              >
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
            // Layout strings go in first so that tokens inside them are present when the value
            // replacements run.
            template = template.Replace("{{head}}", _layout.head);
            template = template.Replace("{{footer}}", _layout.footer);
            template = template.Replace("{{header}}", _layout.header);
            // Encoding makes a name such as "Ann <Ops>" display literally inside the quotation
            // marks instead of opening a tag.
            template = template.Replace("{{assigneeName}}", WebUtility.HtmlEncode(assigneeName));
            template = template.Replace("{{documentName}}", WebUtility.HtmlEncode(documentName));
            template = template.Replace("{{userName}}", WebUtility.HtmlEncode(userName));
            // The link goes into the href attribute unchanged, so the caller supplies it already
            // complete.
            template = template.Replace("{{openChatUrl}}", openChatUrl);
            template = template.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
            template = template.Replace("{{orgLogo}}", orgLogo);
            return template;
        }

    }
}
