/*
 * Builds the HTML email that delivers a six-digit passcode for disabling two-factor
 * authentication. A fixed page skeleton is first filled with shared fragments from _layout. Then
 * every OTP digit placeholder and both organisation placeholders are replaced across the whole
 * assembled text, so placeholders inside those fragments are filled too.
 */
namespace e_signature_dotnet.src.EmailTemplates;

public static class _2FADisableTemplate {
	public static string GetTemplate(string OTPCODE, string orgName, string orgLogo) {
		string emailTemplate =
@"<!DOCTYPE html>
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
              <img src=""https://storage.googleapis.com/example-public-bucket/new-mail/disable-2fa.png"" alt="""" />
            </div>
            <h2 style=""color: #151529; margin: 0; font-size: 24px; font-weight: 600"">
              2FA Disable
            </h2>
          </div>

          <!-- OTP Section -->
          <div style=""text-align: center; margin-bottom: 30px"">
            <p style=""color: #151529; font-size: 15px; margin: 0 0 15px 0"">
              Your one-time passcode (OTP) for disabling the 2FA is provided below.
            </p>
            {{otpTable}}
            <p style=""color: #151529; margin: 15px 0"">
              Please enter this code to confirm you want to disable 2FA
            </p>
          </div>
      </div>
      <table width=""100%"" cellspacing=""0"" cellpadding=""0"">
        <tr>
          <td align=""right"">
            <img src=""https://storage.googleapis.com/example-public-bucket/new-mail/shadow-icon.png"" alt="""" style=""display: block;"" />
          </td>
        </tr>
      </table>
      <!-- Footer Section -->
    </div>
  {{footer}}
  </body>
</html>
";
		// Fragments go in before any digit or organisation substitution, because reversing the
		// order would leave placeholders that sit inside the fragments unreplaced.
		emailTemplate = emailTemplate.Replace("{{head}}", _layout.head);
		emailTemplate = emailTemplate.Replace("{{footer}}", _layout.footer);
		emailTemplate = emailTemplate.Replace("{{header}}", _layout.header);
		emailTemplate = emailTemplate.Replace("{{otpTable}}", _layout.otpTable);

		// Reads exactly the first six characters of the code. A code shorter than six throws
		// IndexOutOfRangeException, a null code throws NullReferenceException, and characters past
		// the sixth are ignored.
		for (int i = 0; i < 6; i++) {
			// The quadrupled braces escape interpolation, so for i = 0 the search text is
			// {{OTP_1}}. With code 482913, that placeholder becomes 4.
			emailTemplate = emailTemplate.Replace($"{{{{OTP_{i + 1}}}}}", OTPCODE[i].ToString());

		}
		// Organisation values go in last; the name is HTML-encoded and the logo is inserted as given.
		emailTemplate = emailTemplate.Replace("{{orgName}}", System.Net.WebUtility.HtmlEncode(orgName));
		emailTemplate = emailTemplate.Replace("{{orgLogo}}", orgLogo);
		return emailTemplate;
	}
}
