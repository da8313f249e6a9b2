/*
 * Produces the HTML document for the failed-payment mail: a centered logo, a bordered card with an
 * image, heading, message and button, then a contact block with a phone line, a site line and four
 * linked social icons. GetTemplate hands back its raw string literal exactly as written, with no
 * token replacement and no encoding step, so the caller receives the literal below character for
 * character. All styling sits in one style block in the head, and a media query reflows the
 * contact footer on narrow screens.
 */
namespace e_signature_dotnet.EmailTemplates
{
    /// <summary>
    /// Static class with no fields, so calls share no state and need no setup or ordering.
    /// </summary>
    public static class PaymentFailedEmailTemplate
    {
        /// <summary>
        /// The media query uses max-width 600px, which is inclusive. At a 600px viewport .footer
        /// switches from flex to block, so the phone, site and icon lines stack vertically, and
        /// footer-a and footer-b lose their divider border, their 52px right padding and their 30px
        /// right margin. At 601px the flex row applies, and each of those two items takes 52 + 30 =
        /// 82px beyond its text, plus a 1px border.
        /// </summary>
        public static string GetTemplate(string fullName, string docTitle, string signUrl)
        {
            // Raw string literal: the content starts on the line after the opening quotes, and the
            // closing quotes sit at column zero, so no indentation is stripped and every line
            // keeps its leading spaces and tabs. The double quotes in attributes and CSS need no
            // escaping. With no $ prefix, the CSS braces are plain characters. The blank lines
            // before the closing quotes stay in the string, and only the last newline is dropped.
            // Any text that holds three double quotes in a row would end the literal early, so it
            // would need a longer delimiter.
            var template = """
<!DOCTYPE html>
<html lang="en">
  <head>
    <meta charset="UTF-8" />
    <meta name="viewport" content="width=device-width, initial-scale=1.0" />
    <link
      href="https://fonts.cdnfonts.com/css/sf-pro-display"
      rel="stylesheet"
    />
    <style>
      @import url("https://v1.fontapi.ir/css/SFProDisplay");

      * {
        font-family: "SF Pro Display", sans-serif;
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

        .social-icon {
          margin-right: 5px;
        }
      }
    </style>
    <title>Payment Failed</title>
  </head>
  <body>
    <div class="container">
      <div class="logo">
        <img
          src="https://storage.googleapis.com/mail-assets-public-bucket/Mail/e-blue-logo.png"
        />
      </div>
      <div class="card">
        <div style="margin-top: 20px">
          <img
            src="https://storage.googleapis.com/mail-assets-public-bucket/Mail/payment-failed.png"
          />
        </div>
        <h2 class="heading">Payment Failed</h2>
        <p class="description">
          Don't worry, we will try your payment again over the next few days. To
          keep EvdeRio premium you may need to update your payment details.
        </p>
        <a href="#" class="button">Renew Payment</a>
      </div>
      <div class="company-info">
        <div style="font-weight: 400; font-size: 14px; color: #14121e">
          <p>This email was sent by <b>EvdeRio</b>.</p>
          <p>
            Please do not reply to this email. We cannot accept electronic
            replies to this email address.
          </p>
        </div>
        <p style="font-size: 14px; font-weight: 600; color: #6179f2">
          <strong>Get In Touch</strong>
        </p>
        <div class="footer">
          <div class="footer-a">+1 555 000 5555</div>
          <div class="footer-b">www.evderio.com</div>
          <div class="social">
            <a href="#" class="social-icon">
              <img
                width="20"
                height="20"
                src="https://storage.googleapis.com/mail-assets-public-bucket/Mail/new-facebook.png"
              />
            </a>
            <a href="#" class="social-icon">
              <img
                width="20"
                height="20"
                src="https://storage.googleapis.com/mail-assets-public-bucket/Mail/new-twitter.png"
              />
            </a>
            <a href="#" class="social-icon">
              <img
                width="20"
                height="20"
                src="https://storage.googleapis.com/mail-assets-public-bucket/Mail/new-linkedin.png"
              />
            </a>
            <a href="#" class="social-icon">
              <img
                width="20"
                height="20"
                src="https://storage.googleapis.com/mail-assets-public-bucket/Mail/new-instagram.png"
              />
            </a>
          </div>
        </div>
      </div>
    </div>
  </body>
</html>



""";
            // Returns the whole document from <!DOCTYPE html> to </html>. It has none of the
            // {{...}} or [[...]] tokens that the other templates in this folder use, so a
            // token-replacement pass run on it changes nothing.
            return template;
        }
    }
}
