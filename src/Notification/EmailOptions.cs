/*
 * Plain settings for sending email, each defaulting to an empty string, false or port 25, so a
 * freshly created instance has no null values.
 */
using System;

namespace DordaTec.Common.Notification
{
    public class EmailOptions
    {
        public string Server { get; set; } = String.Empty;
        public int Port { get; set; } = 25;
        public string User { get; set; } = String.Empty;
        public string DefaultAlias { get; set; } = String.Empty;
        public string Password { get; set; } = String.Empty;
        public bool UseSsl { get; set; } = false;
        public bool RequiresAuthentication { get; set; } = false;
        public string PreferredEncoding { get; set; } = String.Empty;
        /// <summary>
        /// The AWS key pair and region sit beside the server login settings; nothing in this class
        /// decides which of the two sets is used.
        /// </summary>
        public string AWSAccessKey { get; set; } = String.Empty;
        public string AWSSecretKey { get; set; } = String.Empty;
        public string AWSRegion { get; set; } = String.Empty;
    }
}
