/*
 * Supplies a generic OTP email page as a fixed string with its own embedded styles. Unlike the
 * other templates it takes no input and fills nothing in. The returned HTML still holds the
 * {{code}} token in its code paragraph, so the caller must replace it before sending.
 */
namespace e_signature_dotnet.EmailTemplates
{
    /// <summary>
    /// Has no fields and its method takes no parameters, so every call returns an identical string.
    /// </summary>
    public static class OtpCodeTemplate
    {
        public static string GetTemplate()
        {

            // This verbatim literal mixes two quoting styles. Most attributes use single quotes,
            // which need no escaping, while the social-icon block uses doubled quotes that each
            // become one double quote. The card is fixed at 500px by 320px and the company-info
            // block at 581px. The only media rule, under 600px, just zeroes the container margin,
            // so those fixed widths and the 1rem code spacing stay the same on narrow screens.
            string template = @"<!DOCTYPE html>
<html>
  <head>
  
    <title>Email Template</title>
    <meta name='viewport' content='width=device-width, initial-scale=1.0'>
    <style>
      @import url('https://v1.fontapi.ir/css/SFProDisplay');
      * {
        font-family: 'SF Pro Display', sans-serif;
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
        max-width: 500px;
        margin: 0 auto;
        padding: 20px;
      }

      .card {
        padding: 40px;
        padding-bottom: 10px;
        text-align: center;
        border: 1px solid #7b97f5;
        width: 500px;
        height: 320px;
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
        width: 581px;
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
      /*======================================= media Query====================================== */
      @media only screen and (max-width: 600px) {
        .container {     
            margin: 0px;          
          }
      }
    </style>
  </head>
  <body>
    <div class='container'>
      <h3 class='appTitle'>
        eSignature
      </h3>
      <div class='card'>
        <img src='https://cdn-icons-png.flaticon.com/128/18817/18817885.png'>
        <h2 class='heading'>OTP Code</h2>

        <p class='description'>
          We have received an otp code request, here is the
          <br>confirmation code.
        </p>
        <p class='code'>{{code}}</p>
      </div>
      <div class='company-info'>
        <p style='font-size: 14px; font-weight: 500'>
          Get in touch with us at <strong>support@docmail.example</strong> or
          <strong>+1 555 000 5555.</strong>
        </p>
        <p style='font-size: 14px; font-weight: 500'>
          To find out more, please visit <strong>www.docmail.example</strong>
        </p>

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
  </body>
</html>";

            // Returned with {{code}} intact. A caller filling it with string.Replace must match
            // the doubled braces exactly, since a single-brace token such as {code} would not be
            // found.
            return template;

        }
    }
}
