/*
 * Renders the email that confirms an organization deletion request. The body literal is wrapped
 * with the head, header and footer from _layout, and _layout.otpTable supplies the markup for the
 * six-character code. The organization name is encoded into the sentence that names it.
 */
using System;
using System.Net;
using e_signature_dotnet.src.EmailTemplates;

namespace e_signature_dotnet.EmailTemplates
{
    public static class OrganizationDeleteRequestEmailTemplate
    {
        /// <summary>
        /// otpCode must be non-null and at least six characters long, because characters 0 through
        /// 5 are read by index. A shorter code throws IndexOutOfRangeException, and characters past
        /// the sixth are ignored.
        /// </summary>
        public static string GetTemplate(string orgName, string otpCode, string orgLogo)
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
          <div style=""text-align: center; margin-bottom: 10px; padding-top: 30px"">
            <!-- <h1 style=""color: #333; margin: 0 0 10px 0; font-size: 24px;"">2FA Disable Template</h1> -->
            <div style=""margin-bottom: 10px"">
              <img src=""https://storage.googleapis.com/ez-signdocu-public-bucket/new-mail/org-trash-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Organization 
              Deletion 
            </h2>
          </div>

          <!-- OTP Section -->
          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              The organization:<span style=""font-weight: 600;"" >
                {{orgName}} 
              </span>was requested to be deleted.
            </p>
            {{otpTable}}
            <p style=""color:#727178 ; margin: 15px 10px"">
              Please note that all documents, reports, and KPIs related or stored with this organization account will also be deleted permanently.
              <br />
              Please enter this code to confirm you want to delete this organization.
            </p>
          </div>
      </div>
      <table width=""100%"" cellspacing=""0"" cellpadding=""0"">
        <tr>
          <td align=""right"">
            <img src=""https://storage.googleapis.com/ez-signdocu-public-bucket/new-mail/shadow-icon.png"" alt="""" style=""display: block;"" />
          </td>
        </tr>
      </table>
      <!-- Footer Section -->
    </div>
    {{footer}}
  </body>
</html>
";
            template = template.Replace("{{head}}", _layout.head);
            template = template.Replace("{{footer}}", _layout.footer);
            template = template.Replace("{{header}}", _layout.header);
            // This has to run before the loop: the loop only fills {{OTP_n}} tokens present in the
            // string at that point, which includes whatever the otpTable fragment brings in.
            template = template.Replace("{{otpTable}}", _layout.otpTable);
            for (int i = 0; i < 6; i++)
            {
                // Index i maps to token number i+1. For the code "482915", {{OTP_1}} becomes "4"
                // and {{OTP_6}} becomes "5".
                template = template.Replace("{{OTP_" + (i + 1) + "}}", otpCode[i].ToString());
            }
            template = template.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
            // orgLogo goes in unchanged, unlike orgName on the line above, which is HTML-encoded.
            template = template.Replace("{{orgLogo}}", orgLogo);
            return template;
        }
    }
}
