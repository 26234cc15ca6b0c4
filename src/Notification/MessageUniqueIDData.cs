/*
 * Packs four integer IDs and a deployment environment into a fixed 40-character hex string and
 * parses such a string back. GenerateID writes each of the five values as eight lowercase hex
 * digits in a fixed order, and ParseIDData reads them back from the same offsets, so the two must
 * change together. A new instance takes its environment from the ASPNETCORE_ENVIRONMENT variable.
 */
using System;
using System.Text;

namespace DordaTec.Common.Notification
{
    public class MessageUniqueIDData
    {
        public enum Environment
        {
            Development = 1,
            Staging = 2,
            Hotfix = 3,
            Production = 4
        }
        public MessageUniqueIDData()
        {
            string env = System.Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
            // The match ignores case; a missing variable or any other name falls back to
            // Development.
            switch (env?.ToLower())
            {
                case "production": this.Env = Environment.Production; break;
                case "staging": this.Env = Environment.Staging; break;
                case "hotfix": this.Env = Environment.Hotfix; break;
                case "development": this.Env = Environment.Development; break;
                default: this.Env = Environment.Development; break;
            }
        }
        public int ClientID { get; set; }
        public int MessageID { get; set; }
        public int EntityID { get; set; }
        public int EntityType { get; set; }
        public Environment Env { get; set; }

        public string GenerateID()
        {
            // Example: ClientID 26, MessageID 1, EntityID 0, EntityType 3 and Production give
            // 0000001a, 00000001, 00000000, 00000003 and 00000004 run together. A negative value
            // such as -1 becomes ffffffff and parses back to -1.
            return ClientID.ToString("x8") + MessageID.ToString("x8") + EntityID.ToString("x8") + EntityType.ToString("x8") + ((int)Env).ToString("x8");
        }

        public static MessageUniqueIDData ParseIDData(string messageUniqueID)
        {
            if (string.IsNullOrEmpty(messageUniqueID))
                return null;

            // Five fields of eight digits make exactly 40 characters; any other length returns
            // null without parsing.
            if (messageUniqueID.Length != 40)
                return null;

            try
            {
                // The constructor first sets Env from the environment variable, then the
                // initializer overwrites it with the parsed value. A non-hex character throws
                // FormatException, which is logged and rethrown.
                return new MessageUniqueIDData()
                {
                    ClientID = Int32.Parse(messageUniqueID.Substring(0, 8), System.Globalization.NumberStyles.HexNumber),
                    MessageID = Int32.Parse(messageUniqueID.Substring(8, 8), System.Globalization.NumberStyles.HexNumber),
                    EntityID = Int32.Parse(messageUniqueID.Substring(16, 8), System.Globalization.NumberStyles.HexNumber),
                    EntityType = Int32.Parse(messageUniqueID.Substring(24, 8), System.Globalization.NumberStyles.HexNumber),
                    Env = (Environment)Int32.Parse(messageUniqueID.Substring(32, 8), System.Globalization.NumberStyles.HexNumber)
                };
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<MessageUniqueIDData>(ex, 391150);
                throw;
            }
        }

        private static string EncryptDecrypt(string szPlainText, int szEncryptionKey)
        {
            StringBuilder sb = new StringBuilder(szPlainText);
            StringBuilder outStr = new StringBuilder(szPlainText.Length);
            char Textch;
            for (int iCount = 0; iCount < szPlainText.Length; iCount++)
            {
                Textch = sb[iCount];
                Textch = (char)(Textch ^ szEncryptionKey);
                outStr.Append(Textch);
            }
            return outStr.ToString();
        }
    }
}
