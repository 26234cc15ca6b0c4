using DordaTec.Common.Exceptions;
using DordaTec.Common.FileStore;
using Microsoft.AspNetCore.Http;
using MimeKit;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;

namespace DordaTec.Common.Notification
{
    public class NotificationHelper
    {
        public const int MaxSMSMessageLength = 800;
        #region SMS
        /// <summary>
        /// Counts credits for one SMS. ASCII-only text fits 160 characters in one credit and 153
        /// per part beyond that; any other character lowers these to 70 and 67. E.g. 161 ASCII
        /// characters give 2 credits, and 71 non-ASCII characters give 2.
        /// </summary>
        public static int CalcSMSCredits(string text)
        {
            // Null and empty text cost nothing, unlike any non-empty text.
            if (string.IsNullOrEmpty(text))
                return 0; // 0 credits is the minimal credit
            if (IsEnglishText(text))
                if (text.Length > 160)
                    return Convert.ToInt32(Math.Ceiling(Convert.ToDouble(text.Length) / 153));
                else
                    return 1; // 1 credit is the minimal credit
            if (text.Length > 70)
                return Convert.ToInt32(Math.Ceiling(Convert.ToDouble(text.Length) / 67));
            else
                return 1; // 1 credit is the minimal credit
        }
        private static bool IsEnglishText(string text)
        {
            // Matches only when every character is in the 0–127 range; the '+' makes an empty
            // string fail, but empty text never reaches here.
            return Regex.IsMatch(text, @"^[\u0000-\u007F]+$");
        }
        #endregion SMS
        #region ReminderHelpers
        /// <summary>
        /// This function generates a request calendar attachment which proposes to   
        /// add an event to the recipients calendar. The return is a string that needs  
        /// to be sent along with a content-type header of "text/calendar;method=REQUEST".  
        /// When the request is received by outlook, it asks the user if they would like to   
        /// accept or decline the event.  
        /// </summary>
        /// <param name="mailSubject"></param>
        /// <param name="eventID">The unique ID used to identify the event.</param>
        /// <param name="startEvent">The time the meeting will start.</param>
        /// <param name="endEvent">The time the meeting will end.</param>
        public static string GenerateRequestedReminder(int eventID, DateTime startEvent, DateTime endEvent,
                                                      string mailSubject, string fromAddress, string fromDisplayName)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Placeholders: {0} and {1} are start and end in UTC, so the literal Z holds. {2} is
            // the current time, reused for DTSTAMP, CREATED and LAST-MODIFIED. {3} is the subject,
            // used as both DESCRIPTION and SUMMARY. {4} is a UID built from eventID, so the same
            // ID always gives the same UID. Literal braces added to this template must be doubled.
            return string.Format(stringBuilder.Append("BEGIN:VCALENDAR\r\n")
                                              .Append("VERSION:2.0\r\n")
                                              .Append("METHOD:REQUEST\r\n")
                                              .Append("BEGIN:VEVENT\r\n")
                                              .Append("ORGANIZER;CN={6}:MAILTO:{5}\r\n")
                                              .Append("LOCATION:\r\n")
                                              .Append("DTSTART:{0}\r\n")
                                              .Append("DTEND:{1}\r\n")
                                              .Append("DTSTAMP:{2}\r\n")
                                              .Append("CREATED:{2}\r\n")
                                              .Append("DESCRIPTION:{3}\r\n")
                                              .Append("LAST-MODIFIED:{2}\r\n")
                                              .Append("STATUS:CONFIRMED\r\n")
                                              .Append("SUMMARY:{3}\r\n")
                                              .Append("TRANSP:OPAQUE\r\n")
                                              .Append("UID:{4}\r\n")
                                              .Append("CLASS:PUBLIC\r\n")
                                              .Append("END:VEVENT\r\n")
                                              .Append("END:VCALENDAR")
                                              .ToString(),
                                  startEvent.ToUniversalTime().ToString("yyyyMMddTHHmmssZ"),
                                  endEvent.ToUniversalTime().ToString("yyyyMMddTHHmmssZ"),
                                  DateTime.UtcNow.ToString("yyyyMMddTHHmmssZ"), mailSubject,
                                  $"DordaTecReminder{ eventID}", fromAddress, fromDisplayName);
        }

        public static MailboxAddress ParseMailboxAddress(string address)
        {
            var lt = address.IndexOf('<');
            var gt = lt > -1 ? address.IndexOf('>', lt) : -1;

            if (gt > -1) // format: Some Person <some.person@example.com>
            {
                return new MailboxAddress(
                    address.Substring(0, lt).Trim(),
                    address.Substring(lt + 1, gt - lt - 1).Trim());
            }

            // With no '<', or no '>' after it, the whole string becomes the address and the name
            // is empty.
            return new MailboxAddress("", address);
        }
        #endregion ReminderHelpers
    }
}
