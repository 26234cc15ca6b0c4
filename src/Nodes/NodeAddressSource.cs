namespace DordaTec.Common.Nodes
{
    /// <summary>
    /// Which selection path produced the advertised address.
    /// </summary>
    public enum NodeAddressSource
    {
        /// <summary>
        /// Zero is the default when no selection path is recorded.
        /// </summary>
        Unknown = 0,
        EnvOverride = 1,
        Imds = 2,
        RouteSocket = 3,
        PrivateScan = 4,
    }
}
