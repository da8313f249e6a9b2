/*
 * Builds the HTML email confirming that one or more workspaces were deleted. getTempalte merges a
 * fixed page with the head, header and footer from _layout, fills the organisation name and logo
 * into the header, and writes all deleted workspace names into a single bold span. The layout
 * pieces go in first because the header carries the {{orgName}} and {{orgLogo}} placeholders.
 */
using System.Net;

namespace e_signature_dotnet.src.EmailTemplates
{
    public class WorkspaceDeletedSuccess
    {
        /// <summary>
        /// Returns the complete HTML string. workspaceNames becomes one comma-separated string, so
        /// ["Sales", "HR"] becomes Sales, HR. An empty list leaves the bold span empty, and a null
        /// list makes String.Join throw ArgumentNullException.
        /// </summary>
        public static string getTempalte(List<string> workspaceNames, string orgName, string orgLogo)
        {
            // Only {{head}}, {{header}}, {{footer}} and {{workspaceName}} appear in this page
            // itself; {{orgName}} and {{orgLogo}} arrive with the header. The single
            // {{workspaceName}} slot receives every name when several are passed.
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
          <div style=""text-align: center; margin-bottom: 30px; padding-top: 30px"">
            <!-- <h1 style=""color: #333; margin: 0 0 10px 0; font-size: 24px;"">2FA Disable Template</h1> -->
            <div style=""margin-bottom: 10px"">
              <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/workspace-deletion-success-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Workspace Deleted Successfully
            </h2>
          </div>

          <div style=""text-align: center; margin-bottom: 30px"">
            <p
              style=""
                color: #151529;
                font-size: 15px;
                padding-bottom: 20px;
                margin: 0 10px;
              ""
            >
              Please note that the workspace:
              <span style=""font-weight: 600""> {{workspaceName}} </span> and its related
              templates, documents, reports, KPIs, and any other related information
              have been deleted.
            </p>
            <span
              style=""
                font-size: 12px;
                color: #727178;
                font-weight: 400;
                margin: 0 15px 0 15px;
              ""
            >
              If you did not perform this action and you need to recover your data,
              please contact your account administrator as soon as possible.
            </span>
          </div>
      </div>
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
</html>
";

            // Layout first, then org values, because the org placeholders come in with header.
            emailTemplate = emailTemplate.Replace("{{head}}", _layout.head);
            emailTemplate =  emailTemplate.Replace("{{footer}}", _layout.footer);
            emailTemplate =  emailTemplate.Replace("{{header}}", _layout.header);
            emailTemplate =  emailTemplate.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
            emailTemplate =  emailTemplate.Replace("{{orgLogo}}", WebUtility.HtmlEncode(orgLogo));
            // Names are joined before encoding, so the ", " separator is left as is while each
            // name's <, > or & becomes an entity; a name such as R&D is written as R&amp;D and
            // shows as R&D in the client.
            emailTemplate =  emailTemplate.Replace("{{workspaceName}}", WebUtility.HtmlEncode(String.Join(", ", workspaceNames)));
            
            return emailTemplate;
        }
    }
}
