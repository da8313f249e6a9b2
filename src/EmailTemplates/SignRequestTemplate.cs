/*
 * Builds the HTML body of a signing-request email. A verbatim literal holds the page with {{name}}
 * placeholders. The shared layout's head, header and footer fragments go in first, then the
 * sender, workspace, document, organization and link values are substituted, and the finished
 * string is returned. Each Replace returns a new string, so the result is reassigned at every
 * step.
 */
using System;
using System.Net;

namespace e_signature_dotnet.EmailTemplates;

using e_signature_dotnet.src.EmailTemplates;

public static class SignRequestTemplate
{
    /// <summary>
    /// string.Replace acts on every occurrence, so a placeholder that appears more than once is
    /// filled everywhere. Inside the verbatim literal a doubled quote writes one quote character,
    /// so quotes added to the markup must be doubled too.
    /// </summary>
    public static string GetTemplate(string docName, string orgName, string signUrl, string emailMessage, string orgLogo, string fromUserName, string fromWorkspaceName, string workSpaceEmail)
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
          <div style=""text-align: center; margin-bottom: 10px; padding-top: 30px;"">
            <div style=""margin-bottom: 10px"">
              <img src=""https://assets.example/new-mail/review-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Review and Sign
            </h2>
          </div>

          <!-- OTP Section -->
          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              You received the document <b>{{docName}}</b> to review and sign.
            </p>
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">{{isPassword}}</p>
            <a  href=""{{signUrl}}"" class=""cta-button"" style=""font-size: 24px; text-decoration: none; margin: 15px 15px; padding: 10px"">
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
                Review & Sign Document
              </span>
            </a>
          </div>
      </div>
<div style=""padding: 0 15px; margin-top: 20px;"">
        <div class=""user-avatar-container"" style=""width: fit-content; float: left;"">
          <img class=""user-avatar"" src=""https://assets.example/new-mail/user-icon.png"" alt="""">
        </div>
  
        <div class=""user-details"">
          <span class=""user-name"">{{fromUserName}}</span>
          <span class=""user-org"" style=""white-space: nowrap;"">{{fromWorkspaceName}} | {{orgName}}</span>
         <span style=""font-size:14px; color:#555; display:block;""> {{workSpaceEmail}}</span>
</div>
    </div>

    <div class=""email-message"" style=""padding: 0 15px;"">
        {{emailMessage}}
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
        // Layout fragments go in before the field values, so any placeholder those fragments carry
        // is filled by the replacements below.
        htmlTemplate = htmlTemplate.Replace("{{footer}}", _layout.footer);
        htmlTemplate = htmlTemplate.Replace("{{header}}", _layout.header);
        // HtmlEncode turns characters such as <, > and & into entities, so a name like A&B shows
        // as written rather than being parsed as markup.
        htmlTemplate = htmlTemplate.Replace("{{fromUserName}}", WebUtility.HtmlEncode(fromUserName));
        // A null argument clears its placeholder: HtmlEncode returns null for null, and Replace
        // with a null new value removes each match.
        htmlTemplate = htmlTemplate.Replace("{{fromWorkspaceName}}", WebUtility.HtmlEncode(fromWorkspaceName));
        htmlTemplate = htmlTemplate.Replace("{{workSpaceEmail}}", WebUtility.HtmlEncode(workSpaceEmail));
        htmlTemplate = htmlTemplate.Replace("{{docName}}", WebUtility.HtmlEncode(docName));
        htmlTemplate = htmlTemplate.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
        // Encoding suits an href value. A query such as ?a=1&b=2 becomes ?a=1&amp;b=2, which the
        // mail client decodes back before following the link.
        htmlTemplate = htmlTemplate.Replace("{{signUrl}}", WebUtility.HtmlEncode(signUrl));
        htmlTemplate = htmlTemplate.Replace("{{emailMessage}}", emailMessage);
        htmlTemplate = htmlTemplate.Replace("{{orgLogo}}", orgLogo);

        // The result is a complete HTML document, ready to use as a mail body.
        return htmlTemplate;
    }
}
