/*
 * Returns a fixed welcome email page with the recipient's name in its greeting. The whole document
 * is one verbatim literal joined around a single encoded name: a style block, logo, welcome image,
 * greeting, short text, button, and contact and social links. Unlike the templates here that draw
 * on _layout, nothing comes from shared layout pieces.
 */
namespace e_signature_dotnet.EmailTemplates;

/// <summary>
/// Holds no fields; each call builds the page and returns a new string.
/// </summary>
public static class WelcomeEmailTemplate
{
    /// <summary>
    /// The literal is split in two around the greeting. The first part ends at "Hi, ", the second
    /// begins at the closing h2 tag, and HtmlEncode(fullName) is concatenated between them. A name
    /// such as Ann &amp; Bo therefore appears as Ann &amp;amp; Bo in the markup and renders as
    /// typed. Inside the verbatim parts a doubled quote writes one quote character, so quotes added
    /// when editing must be doubled. Braces need no escaping because neither part is interpolated.
    /// </summary>
    public static string GetTemplate(string fullName, string docTitle, string signUrl)
    {

        // Your HTML template
        string htmlTemplate = @"<!DOCTYPE html>
<html lang=""en"">
  <head>
    <title>Email Template</title>
    <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"" />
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
        max-width: 500px;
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
        padding: 12px 28px;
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

      .logo {
        width: 100%;
        margin-bottom: 20px;
        text-align: center;
        margin-left: 0px;
      }

      @media only screen and (max-width: 600px) {
        .container {
          margin: 0;
        }
      }
    </style>
  </head>
  <body>
    <div class=""container"">
      <div class=""logo"">
        <img
          src=""https://assets.example/Mail/e-blue-logo.png""
        />
      </div>
      <div class=""card"">
        <img
          src=""https://assets.example/Mail/welcome.gif""
        />
        <h2 class=""heading"">Hi, " + System.Net.WebUtility.HtmlEncode(fullName) + @"</h2>
        <p class=""description"">
          Thank you for visiting <strong>eSignature;</strong> we hope we can
          make <br />
          your everyday routine a little easier.
        </p>
        <a href=""#"" class=""button"">Explore eSignature</a>
      </div>
      <div class=""company-info"">
        <p style=""font-size: 14px; font-weight: 400"">
          Get in touch with us at <strong>support@sign-portal.example</strong> or
          <strong>+1 555 000 5555.</strong>
        </p>
        <p style=""font-size: 14px; font-weight: 400"">
          To find out more, please visit <strong>www.sign-portal.example</strong>
        </p>

        <div class=""social"">
          <a href=""#"" class=""social-icon"">
            <img
              width=""20""
              height=""20""
              src=""https://assets.example/Mail/new-facebook.png""
            />
          </a>
          <a href=""#"" class=""social-icon"">
            <img
              width=""20""
              height=""20""
              src=""https://assets.example/Mail/new-twitter.png""
            />
          </a>
          <a href=""#"" class=""social-icon"">
            <img
              width=""20""
              height=""20""
              src=""https://assets.example/Mail/new-linkedin.png""
            />
          </a>
          <a href=""#"" class=""social-icon"">
            <img
              width=""20""
              height=""20""
              src=""https://assets.example/Mail/new-instagram.png""
            />
          </a>
        </div>
      </div>
    </div>
  </body>
</html>

";

        // On viewports 600px wide or less, the media query sets the container margin to 0. Image
        // and font sources are absolute URLs, so the page depends on no attachments.
        return htmlTemplate;
    }
}
