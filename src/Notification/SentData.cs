/*
 * Carrier for one sent message: HTML, plain and simple content, subject, sender, reply-to list, a
 * single recipient and attachments.
 */
namespace DordaTec.Common.Notification
{
    public class SentData
    {
        public string HtmlContent { get; set; }
        public string PlainText { get; set; }
        public string SimpleContent { get; set; }
        public string Subject { get; set; }
        public string Sender { get; set; }
        public string[] ReplyToList { get; set; }
        public string Recipient { get; set; }
        public EmailAttachment[] Attachments { get; set; }
    }
}
