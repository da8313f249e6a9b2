/*
 * Supplies the HTML document for the successful-payment mail: a logo, then a card with an image,
 * heading, thank-you line, divider, a seven-row table of payment details and a link button, then
 * the same contact footer as the failed-payment mail. The details and the button target stay as
 * tokens: "[[...]]" for the table cells and "{{furl}}" for the href. GetTemplate does no
 * replacement itself. Styling is a single head style block, and its media query restacks the
 * footer at 600px and below.
 */
namespace e_signature_dotnet.EmailTemplates
{
    /// <summary>
    /// Static class with no fields. Its one literal is raw and not interpolated, so "{{furl}}"
    /// keeps its braces as text and attribute quotes need no escaping. The closing quotes at column
    /// zero mean no indentation is stripped.
    /// </summary>
    public static class PaymentSuccessEmailTemplate
    {
        /// <summary>
        /// Takes no arguments, so payment and personal values can enter only after the call, by
        /// replacing tokens in the returned text. The literal uses two token syntaxes: square
        /// brackets for the seven table cells (plan, amount, transactionid, cardtype, username,
        /// email, mobile) and curly braces for furl. A replacement pass written for one syntax
        /// leaves the other untouched. Values such as the name and email go in by plain string
        /// replacement downstream, so HTML encoding them falls to the caller, as
        /// RevisionRequestTemplate and SharedTemplate do with WebUtility.HtmlEncode.
        /// </summary>
        public static string GetTemplate()
        {
            // The Amount cell already carries "$ " before its token, so the caller supplies just
            // the number: "19.99" renders as "$ 19.99", and a value that already starts with "$"
            // shows two signs. Each table cell resolves to 7px top, 0 right, 11px bottom and 20px
            // left padding, because the padding-left line after the three-value shorthand
            // overrides its left value. The button's inline background #5972f2 beats the .button
            // class colour #4a73f1, since inline declarations outrank class rules that lack
            // !important.
            var template = """
<!DOCTYPE html>
<html>
  <head>
    <title>Payment Successful Template</title>
    <meta name="viewport" content="width=device-width, initial-scale=1.0" />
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
        line-height: 24px;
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

      h6 {
        color: gray;
        font-size: 12px;
      }

      table {
        width: 100%;
        text-align: left;
        border-collapse: collapse;
      }

      table th {
        color: #b5b7ca;
        font-family: SF Pro Display;
        font-size: 14px;
        font-style: normal;
        font-weight: 600;
        line-height: 24px;
        padding-top: 20px;
        padding-left: 20px;
      }

      table td {
        border-bottom: 1px solid #cfd5f5 !important;
        padding: 7px 0px 11px;
        padding-left: 20px;
        color: #14121e;
        font-family: SF Pro Display;
        font-size: 16px;
        font-style: normal;
        font-weight: 400;
        line-height: 24px;
      }

      table th:first-child {
        border: none;
      }

      tbody tr:last-child {
        border: none;
      }

      .align-right {
        padding-left: 168px;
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
  </head>

  <body>
    <div class="container">
      <div class="logo">
        <img
          src="https://storage.googleapis.com/mail-assets-public-bucket/Mail/e-blue-logo.png"
        />
      </div>
      <div class="card">
        <img
          src="https://storage.googleapis.com/mail-assets-public-bucket/Mail/payment-successfull.png"
        />
        <h2 class="heading">Payment Successful</h2>
        <p class="description" style="font-size: 16px">
          Thank you for subscribing to <b>EvdeRio</b>.
        </p>
        <hr style="border-color: #d2d9ff" />
        <p>
          Your payment has been processed successfully. If you have any
          questions, feel free to contact us.
        </p>
        <table>
          <tbody>
            <tr><th>Plan</th><td>[[plan]]</td></tr>
            <tr><th>Amount</th><td>$ [[amount]]</td></tr>
            <tr><th>Transaction ID</th><td>[[transactionid]]</td></tr>
            <tr><th>Paid with</th><td>[[cardtype]]</td></tr>
            <tr><th>Name</th><td>[[username]]</td></tr>
            <tr><th>Email</th><td>[[email]]</td></tr>
            <tr><th>Mobile</th><td>[[mobile]]</td></tr>
          </tbody>
        </table>
        <a
          href="{{furl}}"
          class="button"
          style="display: inline-block; background-color: #5972f2; color: white"
          >Goto EvdeRio</a
        >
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
            // Returned as is. The "{{furl}}" token in the button href and the "[[...]]" tokens of
            // the payment table reach the caller unreplaced, so whatever sends this mail must
            // replace those exact, case-sensitive tokens. Otherwise they show as literal text.
            return template;
        }
    }
}
