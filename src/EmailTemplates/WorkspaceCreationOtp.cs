/*
 * Builds the HTML email that carries a six-character one-time passcode for creating a workspace.
 * The fixed page is merged with the head, header, footer and OTP table from _layout, then each
 * passcode character goes into its own cell, and the organisation name and logo fill the header.
 * The layout pieces must be spliced in before the characters and org values are inserted, since
 * those placeholders exist only inside the pieces.
 */
using System.Net;

namespace e_signature_dotnet.src.EmailTemplates
{
    public class WorkspaceCreationOtp
    {
        /// <summary>
        /// otp must have at least six characters: otp[i] for i up to 5 throws
        /// IndexOutOfRangeException on a shorter string, and any characters after the sixth are
        /// ignored. A null otp throws NullReferenceException at the first index.
        /// </summary>
        public static string GetTemplate(string orgName, string otp, string orgLogo)
        {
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
            <!-- <h1 style=""color: #333; margin: 0 0 10px 0; font-size: 24px;"">2FA Disable Template</h1> -->
            <div style=""margin-bottom: 10px"">
              <img src=""https://storage.googleapis.com/ez-briteren-public-bucket/new-mail/workspace-creation-icon.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              Workspace Creation Request
            </h2>
          </div>

          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              Here is your one-time passcode (OTP) for workspace creation:
            </p>
            {{otpTable}}
            <p style=""color: #151529; margin: 15px 0"">
              Please enter this code in the workspace creation form to verify your
              <br />
              email address and create the workspace.
            </p>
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

            emailTemplate = emailTemplate.Replace("{{head}}", _layout.head);
            emailTemplate =  emailTemplate.Replace("{{footer}}", _layout.footer);
            emailTemplate =  emailTemplate.Replace("{{header}}", _layout.header);
            // otpTable is inserted before the loop because the {{OTP_1}} to {{OTP_6}} placeholders
            // exist only in that fragment.
            emailTemplate =  emailTemplate.Replace("{{otpTable}}", _layout.otpTable);
            
            for(int i = 0; i < 6; i++)
            {
                // In the interpolated string each doubled brace is a literal brace, so for i = 0
                // the search text is {{OTP_1}}; with otp "123456", cell 1 gets 1 and cell 6 gets
                // 6.
                emailTemplate = emailTemplate.Replace($"{{{{OTP_{i + 1}}}}}", otp[i].ToString());
            }
            // Runs after the header splice, so it fills both the mobile and desktop copies of the
            // org name.
            emailTemplate =  emailTemplate.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
            emailTemplate =  emailTemplate.Replace("{{orgLogo}}", WebUtility.HtmlEncode(orgLogo));

            return emailTemplate;
        }
    }
}
