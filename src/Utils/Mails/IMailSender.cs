/*
 * Email contract with three SendEmail overloads: HTML only, HTML plus one byte-array attachment,
 * or that plus a string-keyed dictionary of byte arrays. In that last overload finalizedFileName
 * defaults to "Finalized_File.pdf". Each overload returns Task<bool>.
 */
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;
using MimeKit;
using MailKit.Security;
using MailKit.Net.Smtp;

namespace e_signature_dotnet.Utils.Mails
{
    public interface IMailSender
    {
        Task<bool> SendEmail(string email, string subject, string html);
        Task<bool> SendEmail(string email, string subject, string html, byte[] attachmentBytes, Dictionary<string, byte[]> attachmentsList, string finalizedFileName = "Finalized_File.pdf");
        Task<bool> SendEmail(string email, string subject, string html, byte[] attachmentBytes);

    }
}
