/*
 * Holds one email attachment as a file name, its raw bytes and a MIME media type split into type
 * and subtype.
 */
using MimeKit;
using System;

namespace DordaTec.Common.Notification
{
    public class EmailAttachment
    {
        public String FileName { get; set; }
        public byte[] Content { get; set; }
        public String MediaType { get; set; }
        public String MediaSubtype { get; set; }

        public EmailAttachment()
        {
        }
    }
}
