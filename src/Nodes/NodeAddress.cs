using StackExchange.Redis;

namespace DordaTec.Common.Nodes
{
    /// <summary>
    /// The resolved address for THIS node. Produced by NodeAddressProvider.
    /// </summary>
    public class NodeAddress
    {
        /// <summary>
        /// Private address of the node; may be null when resolution failed, in which case BaseUrl
        /// stays null too.
        /// </summary>
        public string Address { get; set; }
        public string BaseUrl { get; set; }
        /// <summary>
        /// Records which resolution step produced the address; Unknown means all failed.
        /// </summary>
        public NodeAddressSource Source { get; set; }

        public string InstanceId { get; set; }
        public string AvailabilityZone { get; set; }
        public string PublicAddress { get; set; }

        /// <summary>The configured registerSelf value when set; otherwise true only for an env override or IMDS source.</summary>
        public bool CanPublish { get; set; }
    }
}
