/*
 * Builds the HTML body of an email telling a user they were added to a chat about a document.
 * GetTemplate starts from a page skeleton with double-brace tokens and splices in the shared head,
 * header and footer strings from _layout. It then fills in the document name, chat link and
 * organization values. No state is kept between calls.
 */
using System.Net;

namespace e_signature_dotnet.src.EmailTemplates
{
    public class ChatCoversationTemplate
    {
        /// <summary>
        /// documentName and orgName are HTML-encoded before insertion. openChatUrl and orgLogo go
        /// in verbatim, so callers pass them already in the form they should take inside the
        /// markup.
        /// </summary>
        public static string GetTemplate(string documentName, string openChatUrl, string orgName, string orgLogo)
        {
            string template = @"<!DOCTYPE html>
<html>
  {{head}}
  <body class=""header-container"" style=""background-color: #f5f6fb; margin: 0; padding: 20px"">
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
            <!-- <h1 style=""color: #333; margin: 0 0 10px 0; font-size: 24px;"">2FA Disable Template</h1> -->
            <div style=""margin-bottom: 10px"">
              <img src=""https://cdn.mail-assets.example/new-mail/chat-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Chat Conversation
            </h2>
          </div>

          <!-- OTP Section -->
          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              You have been added to a chat conversation regarding your <br />
              document “{{documentName}}”.
            </p>

            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">{{isPassword}}</p>

            <a href=""{{openChatUrl}}"" class=""cta-button"" style=""font-size: text-decoration: none; 24px; margin: 15px 15px; padding: 10px"">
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
                Open Chat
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
            // Layout pieces are inserted before the value tokens, so any {{orgName}} or
            // {{orgLogo}} tokens they carry are reached by the later Replace calls; doing these
            // last would leave such tokens unfilled.
            template = template.Replace("{{head}}", _layout.head);
            template = template.Replace("{{footer}}", _layout.footer);
            template = template.Replace("{{header}}", _layout.header);
            template = template.Replace("{{documentName}}", WebUtility.HtmlEncode(documentName));
            // The link goes into the href of the Open Chat anchor exactly as given, with no
            // encoding.
            template = template.Replace("{{openChatUrl}}", openChatUrl);
            // Replace affects every occurrence, so each copy of the token across the page and the
            // merged layout text gets the same value.
            template = template.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
            template = template.Replace("{{orgLogo}}", orgLogo);

            return template;
        }

    }
}
