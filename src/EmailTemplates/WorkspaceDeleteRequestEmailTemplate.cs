/*
 * Builds the HTML body of the email that confirms a workspace deletion with a six-character code.
 * The layout's head, header, footer and code-table fragments are spliced into the page literal
 * first. Each code character then fills its own slot, the organization and workspace names go in,
 * and the finished string is returned.
 */
using System;
using System.Net;
using e_signature_dotnet.src.EmailTemplates;

namespace e_signature_dotnet.EmailTemplates;

public static class WorkspaceDeleteRequestEmailTemplate
{
    /// <summary>
    /// otpCode must be non-null with at least six characters. A shorter code throws
    /// IndexOutOfRangeException from the indexer, and characters past the sixth are ignored.
    /// </summary>
    public static string GetTemplate(string orgName, string otpCode, string workspaceName, string orgLogo)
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
          <div style=""text-align: center; margin-bottom: 10px; padding-top: 30px"">
            <!-- <h1 style=""color: #333; margin: 0 0 10px 0; font-size: 24px;"">2FA Disable Template</h1> -->
            <div style=""margin-bottom: 10px"">
              <img src=""https://assets.example/new-mail/org-trash-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Workspace Deletion 
            </h2>
          </div>

          <!-- OTP Section -->
          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              The workspace:<span style=""font-weight: 600;"" >
                {{workspaceName}} 
              </span>was requested to be deleted.
            </p>
            {{otpTable}}
            <p style=""color:#727178 ; margin: 15px 10px"">
              Please note that all documents, reports, and KPIs related or stored with this workspace will also be deleted permanently.
              <br />
              Please enter this code to confirm you want to delete this workspace.
            </p>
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
        htmlTemplate = htmlTemplate.Replace("{{footer}}", _layout.footer);
        htmlTemplate = htmlTemplate.Replace("{{header}}", _layout.header);
        // The OTP slots are not in this page's own literal, so they come from the otpTable
        // fragment, which must go in before the loop.
        htmlTemplate = htmlTemplate.Replace("{{otpTable}}", _layout.otpTable);

        for (int i = 0; i < 6; i++)
        {
            // Doubled braces escape in the interpolated string, so i = 0 yields {{OTP_1}} and
            // places otpCode[0]. With 482913 the slots read 4, 8, 2, 9, 1, 3 in order.
            htmlTemplate = htmlTemplate.Replace($"{{{{OTP_{i + 1}}}}}", otpCode[i].ToString());
        }

        htmlTemplate = htmlTemplate.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
        htmlTemplate = htmlTemplate.Replace("{{orgLogo}}", orgLogo);
        // workspaceName is HTML-encoded, so any markup characters in it show as text.
        htmlTemplate = htmlTemplate.Replace("{{workspaceName}}", WebUtility.HtmlEncode(workspaceName));

        return htmlTemplate;
    }
}
