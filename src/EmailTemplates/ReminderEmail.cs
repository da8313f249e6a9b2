/*
 * Builds the HTML body of a signing reminder email as one string. GetTemplate starts from a fixed
 * page with {{...}} placeholders, splices in the shared head, header and footer from _layout, then
 * fills the remaining placeholders with the caller's values, HTML-encoding every inserted value
 * except emailMessage. The splice has to come first, because the header brings its own {{orgName}}
 * and {{orgLogo}} placeholders that the later steps fill. No state is kept between calls.
 */
using System.Net;

namespace e_signature_dotnet.src.EmailTemplates;

public static class ReminderEmail
{
    /// <summary>
    /// Returns the finished HTML. Each value fills every copy of its placeholder, since
    /// string.Replace replaces all occurrences: fromUserName, fromWorkspaceName and emailMessage
    /// each appear twice, once in the main layout and once in the Outlook-only block, and orgName
    /// appears four times once the header is in. workSpaceEmail is shown only in the Outlook-only
    /// block.
    /// </summary>
    public static string GetTemplate(
        string fullName,
        string docTitle,
        string signUrl,
        string emailMessage,
        string fromUserName,
        string fromWorkspaceName,
        string orgName,
        string documentPassword = "",
        string orgLogo = "",
        string workSpaceEmail = ""
    )
    {
        // In this verbatim string each doubled quote becomes a single quote in the output. The
        // block between [if mso] and [endif] is read only by Outlook for Windows, which shows the
        // sender details as a table; other clients treat it as a comment and show the div layout
        // above it.
        string emailTemplate = @"<!DOCTYPE html>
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
              <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/reminder-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Reminder <br />
              Document For Signature
            </h2>
          </div>

          <!-- OTP Section -->
          <div style=""text-align: center; margin-bottom: 30px;border-bottom: 1px solid lightgray; margin-top: 10px; padding-bottom: 20px"">
            <p
              style=""
                color: #151529;
                font-size: 15px;
                line-height: 22px;
                margin: 0 0 15px 0;
              ""
            >
              Your still have a document to review and sign.
            </p>
            <a href=""{{docUrl}}"" class=""cta-button"" style=""font-size: 24px; text-decoration: none; margin: 15px 15px; padding: 10px;"">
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
          <img class=""user-avatar"" src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/user-icon.png"" alt="""">
        </div>
  
        <div class=""user-details"">
          <span class=""user-name"">{{fromUserName}}</span>
          <span class=""user-org"" style=""white-space: nowrap;"">{{fromWorkspaceName}} | {{orgName}}</span>
        </div>
    </div>

    <div class=""email-message"" style=""padding: 0 15px;"">
        {{emailMessage}}
    </div>

    <!-- Outlook Fallback -->
    <!--[if mso]>
    <div style=""margin-top:20px;padding:0 30px;"">
        <table cellpadding=""0"" cellspacing=""0"" border=""0"">
        <tr>
            <td width=""40"" valign=""top"" style=""padding-right:8px;"">
            <img width=""40"" height=""40"" src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/user-icon.png"" alt="""">
            </td>
            <td valign=""middle"">
            <div style=""font-size:16px;font-weight:600;"">{{fromUserName}}</div>
            <div style=""color:#15152999;font-size:14px;opacity:0.8;margin-top:2px;"">
                {{fromWorkspaceName}} | {{orgName}}
            </div>
            <span style=""font-size:14px; color:#555; display:block;""> {{workSpaceEmail}}</span>
            </td>
        </tr>
        </table>
        <div style=""margin-top:15px;width:100%;"">
        {{emailMessage}}
        </div>
    </div>
    <![endif]-->
      <table width=""100%"" cellspacing=""0"" cellpadding=""0"">
        <tr>
          <td align=""right"">
            <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/shadow-icon.png"" alt="""" style=""display: block;"" />
          </td>
        </tr>
      </table>
      <!-- Footer Section -->
    </div>
    {{footer}}
  </body>
</html>";

        // The three layout pieces are spliced in before any value is inserted, because header
        // carries {{orgLogo}} and {{orgName}}; moving these lines below the value replacements
        // would leave those placeholders as literal text in the email.
        emailTemplate = emailTemplate.Replace("{{head}}", _layout.head);
        emailTemplate = emailTemplate.Replace("{{footer}}", _layout.footer);
        emailTemplate = emailTemplate.Replace("{{header}}", _layout.header);
        emailTemplate = emailTemplate.Replace("{{documentName}}", WebUtility.HtmlEncode(docTitle));
        // HtmlEncode turns an & in a query string into &amp;, the correct form inside an href
        // attribute, and HTML parsing turns it back into & when the link is followed.
        emailTemplate = emailTemplate.Replace("{{docUrl}}", WebUtility.HtmlEncode(signUrl));
        emailTemplate = emailTemplate.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
        emailTemplate = emailTemplate.Replace(
            "{{fromWorkspaceName}}",
            WebUtility.HtmlEncode(fromWorkspaceName)
        );
        emailTemplate = emailTemplate.Replace(
            "{{workSpaceEmail}}",
            WebUtility.HtmlEncode(workSpaceEmail)
        );
        emailTemplate = emailTemplate.Replace("{{fromUserName}}", WebUtility.HtmlEncode(fromUserName));
        // emailMessage is the one value inserted without HtmlEncode, so any tags it holds render
        // as markup in both places it appears, and a bare < or & in it is read by the client as
        // the start of markup or an entity.
        emailTemplate = emailTemplate.Replace(
            "{{emailMessage}}",
            emailMessage
        );
        // With the default empty orgLogo, both header logo images end up with an empty src
        // attribute.
        emailTemplate = emailTemplate.Replace("{{orgLogo}}", WebUtility.HtmlEncode(orgLogo));

        return emailTemplate;
    }
}
