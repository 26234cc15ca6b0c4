/*
 * SMS contract: checks credit, sends a message with a unique-ID object, optional data and a delay
 * in minutes that defaults to 0, and exposes the response, URL, sent data and spent credits.
 */
using System.Collections.Generic;

namespace DordaTec.Common.Notification
{
    public interface ISMSSender
    {
        int GetCredit(SmsOptions smsSettings);
        bool Send(SmsOptions smsSettings, string sender, string receiver, string subject, string message, MessageUniqueIDData messageUniqueIDData, List<object> data = null, int delayMinutes = 0);
        string SubscribeInfo { get; set; }
        string ResponseMessage { get; }
        string URL { get; }
        SentData SentData { get; }
        int SpentCredits { get; }
        string CallbackURL { get; set; }
    }
}
