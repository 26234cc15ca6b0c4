/*
 * Settings for sending SMS: account login, AWS credentials and region, an admin phone, and
 * callback URLs. Delivery-report callbacks have one URL per environment. Every string defaults to
 * empty rather than null, so unset values read as "".
 */
namespace DordaTec.Common.Notification
{
    public class SmsOptions
    {
        public string CompanyName { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string AWSAccessKey { get; set; } = string.Empty;
        public string AWSSecretKey { get; set; } = string.Empty;
        public string AWSRegion { get; set; } = string.Empty;
        public string AdminMobilePhone { get; set; } = string.Empty;
        public string CallbackURL { get; set; } = string.Empty;
        public string DLRCallbackURL_Development { get; set; } = string.Empty;
        public string DLRCallbackURL_Staging { get; set; } = string.Empty;
        public string DLRCallbackURL_Hotfix { get; set; } = string.Empty;
        public string DLRCallbackURL_Production { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to false, so delivery-report requests are not traced unless set.
        /// </summary>
        public bool TraceDLRRequest { get; set; }
    }
}
