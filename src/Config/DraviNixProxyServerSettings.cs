/*
 * Plain settings class for a proxy server: URL, shared encryption key, client ID and allowed
 * management IPs.
 */
namespace DordaTec.Common.Config
{
    public class DraviNixProxyServerSettings
    {
        public string URL { get; set; }
        public string SharedEncryptionKey { get; set; }
        public int DordaTecSupport_ClientID { get; set; }
        public string ManagementAllowedIPs { get; set; }
    }
}
