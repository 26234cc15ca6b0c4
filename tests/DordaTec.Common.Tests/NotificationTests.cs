/*
 * Checks notification helpers: SMS credit counts, an iCalendar meeting request, parsing of mailbox
 * addresses, and a fixed-width hex message ID that carries client, message, entity and environment
 * values. Every helper is static and pure, so each case is a direct input-to-output check.
 */
using DordaTec.Common.Notification;
using System;
using Xunit;

namespace DordaTec.Common.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// Plain ASCII text fits 160 characters in one part and 153 per part once split (306 = 2 ×
        /// 153, 307 needs 3); Hebrew text uses the Unicode limits of 70 and 67 (134 = 2 × 67, so
        /// 135 needs 3). Empty text costs 0.
        /// </summary>
        [Theory]
        [InlineData(0, 'a', 0)]
        [InlineData(160, 'a', 1)]
        [InlineData(161, 'a', 2)]
        [InlineData(306, 'a', 2)]
        [InlineData(307, 'a', 3)]
        [InlineData(70, 'ש', 1)]
        [InlineData(71, 'ש', 2)]
        [InlineData(135, 'ש', 3)]
        public void CalcSMSCredits_CountsPartsByAlphabet(int length, char letter, int credits)
        {
            Assert.Equal(credits, NotificationHelper.CalcSMSCredits(new string(letter, length)));
        }

        [Fact]
        public void CalcSMSCredits_OneNonAsciiCharacterSwitchesTheAlphabet()
        {
            // The single Hebrew letter moves all 160 characters to the Unicode limits: 160 over 67
            // per part rounds up to 3.
            Assert.Equal(3, NotificationHelper.CalcSMSCredits(new string('a', 159) + "ש"));
        }

        [Fact]
        public void GenerateRequestedReminder_BuildsCalendarRequestInUtc()
        {
            var start = new DateTime(2026, 3, 5, 14, 7, 9, DateTimeKind.Utc);
            string text = NotificationHelper.GenerateRequestedReminder(77, start, start.AddHours(1), "Checkup", "clinic@example.com", "Clinic");

            // Lines end with CRLF, as iCalendar requires.
            Assert.StartsWith("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nMETHOD:REQUEST\r\n", text);
            Assert.Contains("ORGANIZER;CN=Clinic:MAILTO:clinic@example.com\r\n", text);
            // Times are written as UTC in yyyyMMddTHHmmssZ form; the end is one hour after the
            // start.
            Assert.Contains("DTSTART:20260305T140709Z\r\nDTEND:20260305T150709Z\r\n", text);
            Assert.Contains("DESCRIPTION:Checkup\r\n", text);
            Assert.Contains("SUMMARY:Checkup\r\n", text);
            // The UID is a fixed prefix followed by the reminder ID, 77 here.
            Assert.Contains("UID:DordaTecReminder77\r\n", text);
            Assert.EndsWith("END:VEVENT\r\nEND:VCALENDAR", text);
        }

        [Fact]
        public void ParseMailboxAddress_WithAndWithoutName()
        {
            var named = NotificationHelper.ParseMailboxAddress(" Some Person <some.person@example.com>");
            // The leading space is trimmed from the display name.
            Assert.Equal("Some Person", named.Name);
            Assert.Equal("some.person@example.com", named.Address);

            var plain = NotificationHelper.ParseMailboxAddress("some.person@example.com");
            // Without a display name, Name is an empty string, not null.
            Assert.Equal("", plain.Name);
            Assert.Equal("some.person@example.com", plain.Address);
        }

        [Fact]
        public void MessageUniqueID_RoundTrips_AndRejectsOtherLengths()
        {
            var data = new MessageUniqueIDData { ClientID = 26, MessageID = 1000, EntityID = -1, EntityType = 7, Env = MessageUniqueIDData.Environment.Hotfix };
            string id = data.GenerateID();

            // Each of the five values is written as 8 hex digits of a 32-bit integer: 26 is
            // 0000001a, 1000 is 000003e8, -1 is ffffffff (two's complement), 7 is 00000007, and
            // the last 8 digits hold Env.
            Assert.Equal("0000001a000003e8ffffffff0000000700000003", id);
            var parsed = MessageUniqueIDData.ParseIDData(id);
            Assert.Equal((26, 1000, -1, 7, MessageUniqueIDData.Environment.Hotfix), (parsed.ClientID, parsed.MessageID, parsed.EntityID, parsed.EntityType, parsed.Env));

            // Any length other than 40 characters, one short or empty, gives null rather than an
            // error.
            Assert.Null(MessageUniqueIDData.ParseIDData(id.Substring(1)));
            Assert.Null(MessageUniqueIDData.ParseIDData(""));
            // A 40-character string that is not hex throws FormatException instead of returning
            // null.
            Assert.Throws<FormatException>(() => MessageUniqueIDData.ParseIDData(new string('z', 40)));
        }
    }
}
