/*
 * Sends email asynchronously; the data, attachment and reply-to lists default to null. It also
 * exposes SentData and SpentCredits.
 */
using DordaTec.Common.FileStore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DordaTec.Common.Notification
{
    public interface IEmailSender
    {
        Task SendEmailAsync(EmailOptions emailOptions, string sender, string recipient, string subject, string content, List<object> data = null, List<EmailAttachment> attachments = null, List<string> replyToList = null);
        SentData SentData { get; }
        int SpentCredits { get; }
    }
}
