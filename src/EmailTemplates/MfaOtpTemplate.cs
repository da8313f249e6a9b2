/*
 * Builds the HTML body of an email that delivers a one-time multi-factor authentication code. A
 * single static method holds the whole page as one string constant and swaps the code into it,
 * with no other state or setup. The page is a centred card with a heading, a short explanation,
 * the code in large spaced digits and a fixed expiry notice, followed by a footer of contact
 * details and social icons. Styling sits in an embedded style block, because the result is sent as
 * one self-contained HTML string.
 */
namespace e_signature_dotnet.src.EmailTemplates
{
    /// <summary>
    /// The class has no fields, so each call depends only on its argument and calls may come in any
    /// order.
    /// </summary>
    public static class MfaOtpTemplate
    {
        /// <summary>
        /// Returns the complete page with every "{optCode}" token replaced by otpCode, exactly as
        /// given. Nothing is HTML-encoded or checked. For example, "482913" ends up as &lt;p
        /// class="code"&gt;482913&lt;/p&gt;, while an empty string leaves that paragraph with no
        /// text. The 5-minute expiry line is fixed markup and does not depend on any argument.
        /// </summary>
        public static string GetTemplate(string otpCode)
        {
            // This is a verbatim, non-interpolated literal, so each doubled quote becomes one
            // quote in the output, and the CSS braces stay literal without escaping. That is also
            // why the code is inserted later with Replace rather than string interpolation. The
            // .code rule sets 32px digits with 1rem letter spacing. Under the max-width 600px
            // media query this shrinks to 20px and 10px, and the footer items stack instead of
            // sitting in a row. Any edit to the placeholder inside this markup must keep the exact
            // "{optCode}" spelling, or the Replace call below will not find it.
            string template = @"<!DOCTYPE html>
<html lang=""en"">
  <head>
    <meta charset=""UTF-8"" />
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"" />
    <title>MFA Verification Code</title>
    <style>
      @import url(""https://v1.fontapi.ir/css/SFProDisplay"");
      * {
        font-family: ""SF Pro Display"", sans-serif;
      }
      /* CSS styles for the email template */
      :root {
        --primary: #5972f2;
      }
      body {
        font: normal normal normal 16px/16px Inter;
        margin: 0;
        padding: 0;
        background-color: #f1f1f1;
        background: white;
      }
      .container {
        max-width: 580px;
        margin: 0 auto;
        padding: 20px;
      }
      .card {
        padding: 40px;
        padding-bottom: 10px;
        text-align: center;
        border: 1px solid #7b97f5;

        flex-shrink: 0;
        border-radius: 30px;
        border: 1.5px solid #6179f2;
        background: #fff;
      }
      .card img {
        width: 100px;
      }
      .appTitle {
        color: #5972f2;
        font-family: SF Pro Display;
        font-size: 24px;
        font-style: normal;
        font-weight: 600;
        line-height: normal;
        width: 581px;
        text-align: center;
        margin-bottom: 5px;
      }
      .heading {
        color: #14121e;
        font-family: SF Pro Display;
        font-size: 24px;
        font-style: normal;
        font-weight: 600;
        line-height: normal;
      }
      .subheading {
        font-size: 16px;
        margin-top: 14px;
        margin-bottom: 5px;
        color: var(--primary);
        font-weight: 600;
        line-height: 24px;
        word-wrap: break-word;
      }
      .description {
        margin-top: 18px;
        line-height: 1.5rem;
      }
      .button {
        background-color: #4a73f1;
        display: inline-block;
        padding: 12px 28px;
        border-radius: 43px;
        text-decoration: none;
        margin-top: 10px;
        margin-bottom: 12px;
        gap: 10px;
        color: white;
        font-size: 16px;
        font-family: SF Pro Display;
        font-weight: 600;
        line-height: 24px;
        word-wrap: break-word;
      }
      .company-info {
        text-align: center;
        margin-top: 30px;
      }
      .grid-container {
        display: grid;
        grid-template-columns: 50% 50%;
        box-sizing: border-box;
        margin: 15px 0px;
      }
      .social-icon {
        width: 24px;
        margin-right: 10px;
        text-decoration: none;
      }
      hr {
        width: 80px;
        border: 1px solid #6179f2;
        margin-top: 10px;
      }
      .btnDescription {
        color: #14121e;
        text-align: center;
        margin-top: 14px;
        padding: 0;
        font-family: SF Pro Display;
        font-size: 12px;
        font-style: normal;
        font-weight: 400;
        line-height: 24px;
        opacity: 0.6000000238418579;
      }
      .code {
        color: #5972f2;
        text-align: center;
        letter-spacing: 1rem;
        font-family: SF Pro Display;
        font-size: 32px;
        font-style: normal;
        font-weight: 400;
        line-height: 24px;
      }
      .footer-a {
  border-right: 1px solid rgba(114, 113, 120, 0.5);
  height: 16px;
  padding-right: 52px;
  margin-right: 30px;
}
.footer-b {
  border-right: 1px solid rgba(114, 113, 120, 0.5);
  height: 16px;
  padding-right: 52px;
  margin-right: 30px;
}
      .logo {
        width: 100%;
        margin-bottom: 20px;
        text-align: center;
        margin-left: 0px;
      }
      .footer {
  display: flex;
  font-size: 12px;
  font-weight: 400;
  margin-left: 20px;
  margin-right: 20px;
}
      @media only screen and (max-width: 600px) {
        .container {
          margin: 0px;
        }
        .footer {
          display: block;
          justify-content: center;
	margin-left: 40px;
        margin-right: 40px;
        }
        .footer-a {
          padding-right: 0px;
          margin-bottom: 5px;
          border-right: none;
          margin-right: 0px;
        }
        .footer-b {
          padding-right: 0px;
          margin-bottom: 10px;
          border-right: none;
          margin-right: 0px;
        }
        .code {
          font-size: 20px;
          letter-spacing: 10px;
        }
        .social-icon {
          margin-right: 5px;
        }
      }
    </style>
  </head>
  <body>
    <div class=""container"">
      <div class=""logo"">
        <img
          src=""https://assets.paperleaf.example/Mail/e-blue-logo.png""
        />
      </div>
      <div class=""card"">
        <img
          src=""https://assets.paperleaf.example/Mail/reset-password.png""
        />
        <h2 class=""heading"">MFA Verification Code</h2>
        <p class=""description"">
          To ensure the security of your account, we have generated a
          One-Time<br />
          Password (OTP) for multi-factor authentication.
        </p>
        <p class=""code"">{optCode}</p>
        <p class=""btnDescription"">This code will expire in 5 minutes.</p>
      </div>
      <div class=""company-info"">
        <div style=""font-weight: 400; font-size: 14px; color: #14121e"">
          <p>This email was sent by <b>Paperleaf</b>.</p>
          <p>
            Please do not reply to this email. We cannot accept electronic
            replies to this email address.
          </p>
        </div>
        <p style=""font-size: 14px; font-weight: 600; color: #6179f2"">
          <strong>Get In Touch</strong>
        </p>
        <div class=""footer"">
          <div class=""footer-a"">+1 555 010 0199</div>
          <div class=""footer-b"">www.paperleaf.example</div>
          <div class=""social"">
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://assets.paperleaf.example/Mail/new-facebook.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://assets.paperleaf.example/Mail/new-twitter.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://assets.paperleaf.example/Mail/new-linkedin.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://assets.paperleaf.example/Mail/new-instagram.png""
              />
            </a>
          </div>
        </div>
      </div>
    </div>
  </body>
</html>";

            // Replace placeholders with actual values
            template = template.Replace("{optCode}", otpCode);

            // Replace returns a new string and leaves the constant untouched. If the token were
            // missing, the page would be returned unchanged with no code shown.
            return template;
        }
    }
}
