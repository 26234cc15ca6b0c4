/*
 * Plain UDP settings. ListenPort is nullable, like UDPBroadcaster's listener port, where null or
 * non-positive means no listener thread.
 */
namespace DordaTec.Common.Config
{
    public class UDPBroadcastingSettings
    {
        public string IPAddressPrefix { get; set; }
        public int? ListenPort { get; set; }
        public int SenderPort { get; set; }
        public int RefreshTargetsInterval { get; set; }
    }
}
