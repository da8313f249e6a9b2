/*
 * Sends HTML email over SMTP with MailKit, reading the server, port, sender and credentials from
 * the "EmailSettings" configuration section on every call. The first overload sends a plain HTML
 * message and tries up to three times. It waits a random one to five seconds between attempts. The
 * two attachment overloads build a "mixed" multipart message of HTML plus PDF bytes and try only
 * once. Every attempt opens its own SMTP connection, authenticates, sends and disconnects.
 * Failures are reported as a false result rather than thrown, apart from a bad port in the first
 * overload.
 */
using MailKit.Net.Smtp;
using MimeKit;

namespace e_signature_dotnet.Utils.Mails
{
    public class MailSender : IMailSender
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<MailSender> _logger;
        /// <summary>
        /// Counts total attempts, not retries after the first. The loop runs while attempts &lt; 3,
        /// so at most three sends are made.
        /// </summary>
        private const int MaxRetries = 3;
        public MailSender(IConfiguration configuration, ILogger<MailSender> logger)
        {
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// Sends a body-only message, retrying on any exception thrown while building or sending
        /// it.
        /// </summary>
        public async Task<bool> SendEmail(string email, string subject, string html)
        {
            // Logs only the recipient and subject, never the HTML body.
            _logger.LogInformation("Attempting to send email to - {email} - with subject - {subject}", email, subject);

            var emailSettings = _configuration.GetSection("EmailSettings");

            var smtpServer = _configuration["EmailSettings:SmtpServer"];
            // This parse sits outside any try block. A missing or non-numeric port throws
            // FormatException to the caller before any attempt is made.
            var smtpPort = int.Parse(_configuration["EmailSettings:SmtpPort"] ?? string.Empty);

            var senderName = _configuration["EmailSettings:SenderName"];
            var senderEmail = _configuration["EmailSettings:SenderEmail"];

            var smtpUsername = _configuration["EmailSettings:SmtpUsername"];
            var smtpPass = _configuration["EmailSettings:SmtpPassword"];

            var attempts = 0;
            var sendState = false;

            // Trace: a failure raises attempts to 1, then a delay; a second failure raises it to
            // 2, then a delay; a third failure hits 3 and returns false. The result is three
            // attempts and two delays at most.
            while (attempts < MaxRetries)
            {
                try
                {
                    // The message is rebuilt on each attempt, so a retry never reuses a partly
                    // sent MimeMessage.
                    var emailMessage = new MimeMessage();
                    // Email sender
                    emailMessage.From.Add(new MailboxAddress(senderName,
                        senderEmail));
                    // Receiver address
                    emailMessage.To.Add(new MailboxAddress("",
                        email));
                    // Email subject
                    emailMessage.Subject = subject;
                    emailMessage.Body = new TextPart("html")
                    {
                        Text = html
                    };

                    // Priority Levels
                    emailMessage.Importance = MessageImportance.High;
                    emailMessage.Priority = MessagePriority.Urgent;

                    // A new client per attempt, disposed by using even when an exception is
                    // thrown, so a retry always starts from a fresh connection.
                    using (var client = new SmtpClient())
                    {
                        // The third argument (true) makes the connection use SSL/TLS from the
                        // start. The configured port must therefore be an implicit-TLS port.
                        await client.ConnectAsync(smtpServer, smtpPort, true);
                        // Authenticates with the SmtpUsername and SmtpPassword keys.
                        await client.AuthenticateAsync(smtpUsername, smtpPass);

                        // Sending email 
                        await client.SendAsync(emailMessage);

                        // Passing true sends QUIT to the server before closing the socket.
                        await client.DisconnectAsync(true);

                        sendState = true;

                        return true;
                    }
                }
                catch (Exception)
                {
                    attempts++;
                    sendState = true;
                    // On the last allowed attempt the method returns false at once without
                    // waiting.
                    if (attempts == MaxRetries)
                    {
                        sendState = false;
                        return false;
                    }
                    // Wait before retrying
                    int delayMilliseconds = new Random().Next(1000, 5000);
                    await Task.Delay(delayMilliseconds);
                }
            }
            return sendState;

        }


        /// <summary>
        /// Sends one required attachment plus any number of extra named attachments. It makes a
        /// single attempt with no retry or logging.
        /// </summary>
        public async Task<bool> SendEmail(string email, string subject, string html, byte[] attachmentBytes, Dictionary<string, byte[]> attachmentsList, string finalizedFileName = @"Finalized_File.pdf")
        {
            try
            {
                var emailSettings = _configuration.GetSection("EmailSettings");

                var smtpServer = _configuration["EmailSettings:SmtpServer"];
                // Unlike the retrying overload, this parse is inside the try block, so a bad port
                // makes the method return false.
                var smtpPort = int.Parse(_configuration["EmailSettings:SmtpPort"] ?? string.Empty);

                var smtpUsername = emailSettings.GetValue<string>("Username");
                var smtpPassword = emailSettings.GetValue<string>("Password");

                var senderName = _configuration["EmailSettings:SenderName"];
                var senderEmail = _configuration["EmailSettings:SenderEmail"];

                // These two values are the ones passed to AuthenticateAsync below.
                var smtpUsername2 = _configuration["EmailSettings:SmtpUsername"];
                var smtpPass = _configuration["EmailSettings:SmtpPassword"];

                // MimeContent with ContentEncoding.Default marks the bytes as raw. The Base64
                // transfer encoding is applied when the message is written. The name defaults to
                // "Finalized_File.pdf" unless the caller passes one.
                var attachment = new MimePart()
                {
                    Content = new MimeContent(new MemoryStream(attachmentBytes), ContentEncoding.Default),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = finalizedFileName // Set the filename for the attachment

                };
                // Create the email message
                var emailMessage = new MimeMessage();
                // Email sender
                emailMessage.From.Add(new MailboxAddress(senderName,
                    senderEmail));
                // Receiver address
                emailMessage.To.Add(new MailboxAddress("",
                    email));
                // Email subject
                emailMessage.Subject = subject;


                // Priority Levels
                emailMessage.Importance = MessageImportance.High;
                emailMessage.Priority = MessagePriority.Urgent;

                // Part order is the HTML body first, then the main attachment, then the extra ones
                // in dictionary enumeration order.
                var multiPart = new Multipart("mixed");
                multiPart.Add(new TextPart("html")
                {
                    Text = html
                });
                multiPart.Add(attachment);

                // A null dictionary throws inside the try block, so the method returns false
                // rather than sending without extras.
                if (attachmentsList.Any())
                {
                    foreach (var item in attachmentsList)
                    {
                        // Each dictionary key becomes the attachment file name. A key equal to
                        // finalizedFileName produces two attachments with the same name.
                        var certAttachment = new MimePart()
                        {
                            Content = new MimeContent(new MemoryStream(item.Value), ContentEncoding.Default),
                            ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                            ContentTransferEncoding = ContentEncoding.Base64,
                            FileName = item.Key // Set the filename for the attachment
                        };
                        multiPart.Add(certAttachment);
                    }
                }


                emailMessage.Body = multiPart;
                // Email message body

                // Configure the SMTP client
                using (var client = new SmtpClient())
                {
                    await client.ConnectAsync(smtpServer, smtpPort, true);
                    // Uses the same credential keys as the retrying overload.
                    await client.AuthenticateAsync(smtpUsername2, smtpPass);

                    // Sending email 
                    await client.SendAsync(emailMessage);

                    await client.DisconnectAsync(true);
                    return true;
                }


            }
            catch (Exception)
            {
                // Any failure returns false, whether in building the message, connecting,
                // authenticating or sending. The exception is discarded.
                return false;
            }
        }
        /// <summary>
        /// Single-attachment variant. It makes one attempt, the attachment name is fixed, and there
        /// are no extra parts.
        /// </summary>
        public async Task<bool> SendEmail(string email, string subject, string html, byte[] attachmentBytes)
        {
            {
                try
                {
                    var emailSettings = _configuration.GetSection("EmailSettings");

                    var smtpServer = _configuration["EmailSettings:SmtpServer"];
                    var smtpPort = int.Parse(_configuration["EmailSettings:SmtpPort"] ?? string.Empty);

                    var smtpUsername = emailSettings.GetValue<string>("Username");
                    var smtpPassword = emailSettings.GetValue<string>("Password");

                    var senderName = _configuration["EmailSettings:SenderName"];
                    var senderEmail = _configuration["EmailSettings:SenderEmail"];

                    var smtpUsername2 = _configuration["EmailSettings:SmtpUsername"];
                    var smtpPass = _configuration["EmailSettings:SmtpPassword"];

                    // The attachment is always named "Initiated_Document.pdf", whatever the bytes
                    // contain.
                    var attachment = new MimePart()
                    {
                        Content = new MimeContent(new MemoryStream(attachmentBytes), ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = "Initiated_Document.pdf" // Set the filename for the attachment

                    };

                    // Create the email message
                    var emailMessage = new MimeMessage();
                    // Email sender
                    emailMessage.From.Add(new MailboxAddress(senderName,
                        senderEmail));
                    // Receiver address
                    emailMessage.To.Add(new MailboxAddress("",
                        email));
                    // Email subject
                    emailMessage.Subject = subject;

                    // Priority Levels
                    emailMessage.Importance = MessageImportance.High;
                    emailMessage.Priority = MessagePriority.Urgent;

                    // Produces a two-part mixed message: the HTML body, then the PDF.
                    var multiPart = new Multipart("mixed");
                    multiPart.Add(new TextPart("html")
                    {
                        Text = html
                    });
                    multiPart.Add(attachment);


                    emailMessage.Body = multiPart;
                    // Email message body

                    // Configure the SMTP client
                    using (var client = new SmtpClient())
                    {
                        await client.ConnectAsync(smtpServer, smtpPort, true);
                        await client.AuthenticateAsync(smtpUsername2, smtpPass);

                        // Sending email 
                        await client.SendAsync(emailMessage);

                        await client.DisconnectAsync(true);
                        return true;
                    }


                }
                catch (Exception)
                {
                    // As in the multi-attachment overload, every exception is collapsed into false
                    // with nothing logged.
                    return false;
                }
            }
        }
    }
}
