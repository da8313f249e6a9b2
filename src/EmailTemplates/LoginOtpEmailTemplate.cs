/*
 * Builds the HTML body of a login one-time-password email from a fixed, self-contained page and
 * drops the caller's code into its single placeholder. The page carries its own style block and
 * inline markup, so it needs none of the shared layout fragments the other templates splice in.
 * The code string is the only input, and the finished HTML is the only output.
 */
using System;

namespace e_signature_dotnet.EmailTemplates
{
    /// <summary>
    /// Has no fields, so calls cannot affect each other, and each call rebuilds the page from the
    /// literal.
    /// </summary>
    public static class LoginOtpEmailTemplate
    {
        /// <summary>
        /// Takes the code as an already formatted string and places it as it stands. No length or
        /// digit check happens here, so whatever text the caller passes, including spaces or a
        /// longer token, appears in the code paragraph.
        /// </summary>
        public static string GetTemplate(string OTPCode)
        {
            // This is a verbatim literal, so each doubled quote becomes one quote in the output
            // and line breaks are kept. It is not interpolated, which is why the CSS braces stay
            // plain text and {OTPCode} survives as a literal token for the Replace below. The
            // .code class spreads characters with 1rem letter spacing at 32px. Under the 600px
            // media query that drops to 20px with 10px spacing, and the footer switches from a
            // flex row with vertical dividers to stacked blocks without dividers.
            string template = @"<!DOCTYPE html>
<html lang=""en"">
  <head>
    <meta charset=""UTF-8"" />
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"" />
    <title>Email Template</title>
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
          src=""https://storage.googleapis.com/ez-signdocu-public-bucket/Mail/e-blue-logo.png""
        />
      </div>
      <div class=""card"">
        <img
          src=""https://storage.googleapis.com/ez-signdocu-public-bucket/Mail/reset-password.png""
        />
        <h2 class=""heading"">Verify OTP for Login Request</h2>
        <p class=""description"">
          To ensure the security of your account, we have generated a
          One-Time<br />
          Password (OTP) for you to use during the login process account.
        </p>
        <p class=""code"">{OTPCode}</p>
      </div>
      <div class=""company-info"">
        <div style=""font-weight: 400; font-size: 14px; color: #14121e"">
          <p>This email was sent by <b>EvdeRio</b>.</p>
          <p>
            Please do not reply to this email. We cannot accept electronic
            replies to this email address.
          </p>
        </div>
        <p style=""font-size: 14px; font-weight: 600; color: #6179f2"">
          <strong>Get In Touch</strong>
        </p>
        <div class=""footer"">
          <div class=""footer-a"">+1 555 000 5555</div>
          <div class=""footer-b"">www.evderio.com</div>
          <div class=""social"">
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://storage.googleapis.com/ez-signdocu-public-bucket/Mail/new-facebook.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://storage.googleapis.com/ez-signdocu-public-bucket/Mail/new-twitter.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://storage.googleapis.com/ez-signdocu-public-bucket/Mail/new-linkedin.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://storage.googleapis.com/ez-signdocu-public-bucket/Mail/new-instagram.png""
              />
            </a>
          </div>
        </div>
      </div>
    </div>
  </body>
</html>";
            // string.Replace swaps every occurrence using ordinal comparison, and the token
            // appears once, inside the code paragraph. A null OTPCode removes the token and leaves
            // an empty paragraph. Example: passing "123456" yields <p class="code">123456</p>.
            template = template.Replace("{OTPCode}", OTPCode);
            // Returns the new string produced by Replace; the literal itself is untouched, because
            // .NET strings are immutable.
            return template;
        }
    }
}
