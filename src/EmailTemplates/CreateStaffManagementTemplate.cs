/*
 * Produces a fixed HTML invitation email asking a new staff member to join and activate an
 * account. The page text, styles and footer are constant. The only variable part is the Join link,
 * which is filled from the caller's string by one plain replacement. Unlike the templates in this
 * folder that are built from _layout pieces, this page carries its own head, styles and footer
 * inline.
 */
namespace e_signature_dotnet.src.EmailTemplates
{
    /// <summary>
    /// Stateless holder of one static method; callers use it without creating an instance.
    /// </summary>
    public class CreateStaffManagementTemplate
    {
        /// <summary>
        /// htmlLink becomes the href of the Join button exactly as passed, with no HTML or URL
        /// encoding. A link containing '&amp;' or quotes reaches the markup unchanged, so the
        /// caller provides it in its final form.
        /// </summary>
        public static string GetTemplate(string htmlLink)
        {
            // This is a verbatim literal: doubled quotes yield single quotes, and the braces of
            // the CSS rules are plain characters, so only the exact text {htmllink} acts as a
            // token. On wide screens the footer is a flex row, with separator borders after the
            // phone number and the web address. The media query for screens up to 600px switches
            // the footer to block layout, removes those borders and padding, and tightens the
            // social icon spacing so the items stack. The .card rule sets border twice, and the
            // later 1.5px line is the one applied.
            string template = @"<!DOCTYPE html>
<html lang=""en"">
  <head>
    <meta charset=""UTF-8"" />
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"" />
    <title>Invitation</title>
    <link
      href=""https://fonts.cdnfonts.com/css/sf-pro-display""
      rel=""stylesheet""
    />
    <style>
      @import url(""https://v1.fontapi.ir/css/SFProDisplay"");

      * {
        font-family: ""SF Pro Display"", sans-serif;
      }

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
        margin-top: 10px;
        line-height: 1.5rem;
      }

      .button {
        background-color: #4a73f1;
        display: inline-block;
        padding: 6px 28px;
        border-radius: 43px;
        text-decoration: none;
        margin-top: 10px;
        margin-bottom: 12px;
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
        border: 1px solid var(--primary);
        margin-top: 17px;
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
          margin: 0;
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
          style=""margin-left: auto; margin-right: auto""
          src=""https://cdn.mail-assets.example/Mail/e-blue-logo.png""
        />
      </div>
      <div class=""card"">
        <img
          src=""https://cdn.mail-assets.example/Mail/join-invitation.png""
        />
        <h2 class=""heading"">Invitation to join QuaraNix</h2>
        <p class=""description"">
          You are requested to join <b>EvdeRio</b>. Please click the link
          below to join and activate your account.
        </p>
        <a href=""{htmllink}"" class=""button"" style=""color: white"">Join</a>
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
          <div class=""footer-b"">www.docportal.example</div>
          <div class=""social"">
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://cdn.mail-assets.example/Mail/new-facebook.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://cdn.mail-assets.example/Mail/new-twitter.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://cdn.mail-assets.example/Mail/new-linkedin.png""
              />
            </a>
            <a href=""#"" class=""social-icon"">
              <img
                width=""20""
                height=""20""
                src=""https://cdn.mail-assets.example/Mail/new-instagram.png""
              />
            </a>
          </div>
        </div>
      </div>
    </div>
  </body>
</html>";
            template = template.Replace("{htmllink}", htmlLink);
            // Returns a complete document with its own head and styles, ready to use as an HTML
            // mail body.
            return template;

        }
    }
}
