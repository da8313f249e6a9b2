/*
 * Builds the HTML body of an email carrying a six-character passcode for turning on two-factor
 * authentication. The page is merged with the shared head, header, footer and passcode table from
 * _layout. Each character of the code is then written into its own slot token.
 */
using System.Net;

namespace e_signature_dotnet.src.EmailTemplates
{
    public static class _2FAEnableTemplate
    {
        /// <summary>
        /// OTPCODE must have at least six characters. A shorter string makes the loop throw
        /// IndexOutOfRangeException and a null one throws NullReferenceException; characters after
        /// the sixth are ignored.
        /// </summary>
        public static string GetTemplate(string OTPCODE, string orgName, string orgLogo)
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
        margin-top: 10px;
      ""
    >
      <div style=""padding: 0 15px;"">
          <div style=""text-align: center; margin-bottom: 30px; padding-top: 30px;"">
            <div style=""margin-bottom: 10px"">
              <img src=""https://cdn.mail-assets.example/new-mail/enable-2fa.png"" alt="""" />
            </div>
            <h2
              style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600""
            >
              2FA Enable
            </h2>
          </div>

          <!-- OTP Section -->
          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              Your one-time passcode (OTP) for enabling the 2FA is provided below.
            </p>
            {{otpTable}}
            <p style=""color: #151529; margin: 15px 0"">
              Please enter this code to confirm you want to enable 2FA.
            </p>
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
            template = template.Replace("{{head}}", _layout.head);
            template = template.Replace("{{footer}}", _layout.footer);
            template = template.Replace("{{header}}", _layout.header);
            // The {{OTP_n}} tokens filled below are not in this literal, so they exist only after
            // the layout strings are merged; this call must come before the loop.
            template = template.Replace("{{otpTable}}", _layout.otpTable);

            for (int i = 0; i < 6; i++)
            {
                // The quadrupled braces in the interpolated string emit two literal braces, so i =
                // 0 targets {{OTP_1}} and i = 5 targets {{OTP_6}}. For the code "482913",
                // {{OTP_1}} becomes "4" and {{OTP_6}} becomes "3".
                template = template.Replace($"{{{{OTP_{i + 1}}}}}", OTPCODE[i].ToString());
            }

            template = template.Replace("{{orgName}}", WebUtility.HtmlEncode(orgName));
            template = template.Replace("{{orgLogo}}", orgLogo);

            return template;
        }
    }
}
