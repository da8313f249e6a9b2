/*
 * Builds the revision-request mail from a body literal that holds head, header and footer slots
 * plus tokens for the document name and link. GetTemplate fills them by running plain string
 * replacements in sequence: first the shared layout fragments, then the caller's values, each
 * HTML-encoded with WebUtility.HtmlEncode.
 */
using System;
using System.Net;

namespace e_signature_dotnet.EmailTemplates
{
    public static class RevisionRequestTemplate
    {
        /// <summary>
        /// Each Replace is ordinal and case-sensitive and swaps every occurrence, so a token
        /// written twice is filled twice, and one with different casing stays as literal text.
        /// </summary>
        public static string GetTemplate(string userName, string organizationName, string documentName, string docUrl, string orgLogo)
        {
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
            <div style="margin-bottom: 10px">
              <img src="https://storage.googleapis.com/mail-assets-public-bucket/new-mail/revision-icon.png" alt="" />
            </div>
            <h2
              style="color: #151529; margin: 0; font-size: 24px; font-weight: 600"
            >
              Revision Request
            </h2>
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
            You received a revision request for the document: <span style="font-weight: 600;"> {{documentName}}</span>.
            </p>
            <a href="{{docUrl}}" class="cta-button" style="font-size: 24px; text-decoration: none; margin: 15px 15px; padding: 10px">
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
                View Document Request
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
            // The layout pieces go in before any value replacement, so any {{...}} tokens they
            // contain are filled by the later calls too. In the reverse order, such tokens would
            // remain in the output.
            template = template.Replace("{{footer}}", src.EmailTemplates._layout.footer);
            template = template.Replace("{{header}}", src.EmailTemplates._layout.header);
            template = template.Replace("{{userName}}", WebUtility.HtmlEncode(userName));
            template = template.Replace("{{organizationName}}", WebUtility.HtmlEncode(organizationName));
            // The same organization name fills both {{organizationName}} and {{orgName}}, so
            // either spelling gets the value wherever it appears.
            template = template.Replace("{{orgName}}", WebUtility.HtmlEncode(organizationName));
            // HtmlEncode turns markup characters into entities. For example, "Q&A <v2>" is
            // inserted as "Q&amp;A &lt;v2&gt;" and displays as text instead of being read as tags.
            template = template.Replace("{{documentName}}", WebUtility.HtmlEncode(documentName));
            // The URL is entity-encoded rather than URL-encoded. An & in a query string becomes
            // &amp;, which mail clients decode back to & in the href.
            template = template.Replace("{{docUrl}}", WebUtility.HtmlEncode(docUrl));
            template = template.Replace("{{orgLogo}}", WebUtility.HtmlEncode(orgLogo));

            // Returns the filled document as one string.
            return template;
        }
    }
}
