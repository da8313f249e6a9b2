/*
 * Builds the shared-document mail. It takes a body literal with head, header and footer slots,
 * inserts the common layout fragments from _layout, then replaces the organization name, document
 * title, sign link and logo tokens with HTML-encoded values. It follows the same step order as
 * RevisionRequestTemplate and differs only in the icon, heading, wording and token names.
 */
using System;
using System.Net;

namespace e_signature_dotnet.EmailTemplates
{
    public static class SharedTemplate
    {
        public static string GetTemplate(string orgName, string docTitle, string signUrl, string orgLogo)
        {

            // The title token sits on its own line inside the bold span, surrounded by newlines
            // and spaces. HTML collapses that whitespace, so the title renders with a single space
            // on each side.
            var template = """
<!DOCTYPE html>
<html>
  {{head}}
  <body style="background-color: #f5f6fb; margin: 0; padding: 20px">
    {{header}}
  
    <div class="main-container"
      style="
        max-width: 650px;
        margin: 0 auto;
        background-color: white;
        position: relative;
        border-radius: 8px;
      "
    >
      <div style="padding: 0 15px;">
          <div style="text-align: center; margin-bottom: 10px; padding-top: 30px">
            <!-- <h1 style="color: #333; margin: 0 0 10px 0; font-size: 24px;">2FA Disable Template</h1> -->
            <div style="margin-bottom: 10px">
              <img src="https://storage.googleapis.com/mail-assets-public-bucket/new-mail/shared-icon.png" alt="" />
            </div>
            <h2
              style="color: #151529; margin: 0; font-size: 24px; font-weight: 600"
            >
            Shared Document        </h2>
          </div>

          <!-- OTP Section -->
          <div style="text-align: center; margin-bottom: 30px">
            <p
              style="
                color: #151529;
                font-size: 15px;
                line-height: 22px;
                margin: 0 0 15px 0;
              "
            >
            The document: <span style="font-weight: 600;">
                {{docTitle}}
            </span> has been shared with you.
            </p>
            <a href="{{signUrl}}" class="cta-button" style="font-size: 24px; text-decoration: none; margin: 15px 15px; padding: 10px">
              <span
                style="
                  border-radius: 30px;
                  cursor: pointer;
                  background-color: #6179f2;
                  color: white;
                  font-size: 15px;
                  font-weight: 600;
                  padding: 15px;
                "
              >
                View Document
              </span>
            </a>
          </div>
      </div>
      <table width="100%" cellspacing="0" cellpadding="0">
        <tr>
          <td align="right">
            <img src="https://storage.googleapis.com/mail-assets-public-bucket/new-mail/shadow-icon.png" alt="" style="display: block;" />
          </td>
        </tr>
      </table>
      <!-- Footer Section -->
    </div>
    {{footer}}
  </body>
</html>

""";

            // Replace template placeholders with actual values
            template = template.Replace("{{head}}", src.EmailTemplates._layout.head);
            // Layout first, so any tokens carried by the fragments are reached by the value
            // replacements below.
            template = template.Replace("{{footer}}", src.EmailTemplates._layout.footer);
            template = template.Replace("{{header}}", src.EmailTemplates._layout.header);
            // Only {{docTitle}} and {{signUrl}} occur in this literal itself. {{orgName}} and
            // {{orgLogo}} are filled wherever they appear in the inserted layout pieces.
            template = template.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
            template = template.Replace("{{docTitle}}", WebUtility.HtmlEncode(docTitle));
            // signUrl is HTML-entity-encoded for the double-quoted href. For example, "a?x=1&y=2"
            // becomes "a?x=1&amp;y=2", which clients read back as the original URL.
            template = template.Replace("{{signUrl}}", WebUtility.HtmlEncode(signUrl));
            template = template.Replace("{{orgLogo}}", WebUtility.HtmlEncode(orgLogo));

            // Returns the completed document.
            return template;
        }
    }
}
