/*
 * Describes one registry entry stored as JSON: who the node is, the addresses peers use to reach
 * it, where it runs, and when it started and was last seen; StartedAtUtc ranks peers newest first.
 */
using System;
using System.Collections.Generic;
using StackExchange.Redis;

namespace DordaTec.Common.Nodes
{
	/// <summary>
	/// A single node in the server-node registry.
	/// </summary>
	public class ServerNode
    {
        public string NodeId { get; set; }

        public string Role { get; set; }

        public string Address { get; set; }

        public string BaseUrl { get; set; }

        public string PublicAddress { get; set; }

        public List<string> Capabilities { get; set; }

        public string InstanceId { get; set; }

        public string AvailabilityZone { get; set; }

        public int? ServerId { get; set; }

        public string Version { get; set; }

        public DateTime StartedAtUtc { get; set; }

        public DateTime LastSeenUtc { get; set; }
    }
}
