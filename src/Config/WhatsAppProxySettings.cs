/*
 * Plain settings class holding a proxy URL and two callback URLs, for message data and for contact
 * data.
 */
namespace DordaTec.Common.Config
{
    public class WhatsAppProxySettings
    {
        public string ProxyURL { get; set; }

        public string CallbackMessageDataURL { get; set; }

        public string CallbackContactDataURL { get; set; }

    }
}
