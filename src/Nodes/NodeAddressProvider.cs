/*
 * Works out, once per process, the address this node advertises. It tries, in priority order, an
 * explicit setting or environment override, the cloud instance metadata service, the local end of
 * an outbound UDP route, and then a private IPv4 address of the host name. Current caches the
 * result. Resolve chains the sources with ??, and an exception counts as no result. Finalize turns
 * no result into an Unknown one, builds a default BaseUrl from address and port, and sets
 * CanPublish, which ServerNodeRegistry reads to decide whether it writes heartbeats.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace DordaTec.Common.Nodes
{
	/// <summary>
	/// Resolves this node's own address from the node's own settings, environment and network state,
	/// with no dependency on Redis or any other BO node. Never throws from resolution.
	/// </summary>
	public class NodeAddressProvider
    {
        const string ImdsBaseAddress = "http://169.254.169.254";
        const int DefaultPort = 5000;
        /// <summary>
        /// HttpClient.Timeout applies to each request, and the metadata source makes up to five of
        /// them (token plus four reads).
        /// </summary>
        static readonly TimeSpan ImdsTimeout = TimeSpan.FromSeconds(1);

        static NodeAddress _current;
        static readonly object _locker = new object();

        NodeAddressProvider() { }

        public static NodeAddress Current
        {
            get
            {
                if(_current != null)
                {
                    return _current;
                }

                // The lock makes concurrent first callers resolve only once; the inner check stops
                // a thread that waited on the lock from resolving again.
                lock(_locker)
                {
                    if(_current == null)
                    {
                        _current = Resolve(Environment.GetEnvironmentVariable, GetNodeSettings(), new HttpClientHandler(), ImdsTimeout);
                    }
                }

                return _current;
            }
        }

        /// <summary>
        /// A configuration failure is logged and yields null; every consumer reads settings through
        /// ?. so null simply means nothing configured.
        /// </summary>
        static NodeSettings GetNodeSettings()
        {
            try
            {
                return NodeRegistryConfig.GetNodeSettings();
            }
            catch(Exception ex)
            {
                Logger.ExceptionLog<NodeAddressProvider>(ex);
                return null;
            }
        }

        internal static NodeAddress Resolve(Func<string, string> getEnv, NodeSettings settings, HttpMessageHandler imdsHandler, TimeSpan imdsTimeout)
        {
            NodeAddress resolved;

            try
            {
                // The order is the priority: an override beats IMDS, which beats socket probing. A
                // source that finds nothing returns null so ?? tries the next.
                resolved = ResolveFromEnvOverride(getEnv, settings)
                    ?? ResolveFromImds(imdsHandler, imdsTimeout)
                    ?? ResolveFromRouteSocket()
                    ?? ResolveFromPrivateScan();
            }
            catch(Exception ex)
            {
                Logger.ExceptionLog<NodeAddressProvider>(ex);
                resolved = null;
            }

            return Finalize(resolved, getEnv, settings);
        }

        internal static NodeAddress Finalize(NodeAddress result, Func<string, string> getEnv, NodeSettings settings)
        {
            if(result == null)
            {
                // With no source found, Address stays null, so FillBaseUrl adds nothing and
                // CanPublish is false unless RegisterSelf says otherwise.
                result = new NodeAddress { Source = NodeAddressSource.Unknown };
            }

            FillBaseUrl(result, getEnv, settings);
            result.CanPublish = DetermineCanPublish(result.Source, settings);

            if(!result.CanPublish)
            {
                Logger.Log<NodeAddressProvider>($"NodeAddressProvider: address source is {result.Source}; this node will not publish to the server node registry.", LogLevel.Warning);
            }

            return result;
        }

        internal static NodeAddress ResolveFromEnvOverride(Func<string, string> getEnv, NodeSettings settings)
        {
            var addressRaw = getEnv("DORDATEC_NODE_ADDRESS");
            var baseUrlRaw = getEnv("DORDATEC_NODE_BASEURL");

            // Per field, the environment variable wins over the Nodes setting; FirstNonEmpty skips
            // whitespace, so a blank variable falls back to the setting.
            var address = FirstNonEmpty(addressRaw, settings?.Address);
            var baseUrl = FirstNonEmpty(baseUrlRaw, settings?.BaseUrl);

            if(string.IsNullOrEmpty(address) && string.IsNullOrEmpty(baseUrl))
            {
                return null;
            }

            return new NodeAddress
            {
                Address = !string.IsNullOrEmpty(address) ? address : TryGetHost(baseUrl),
                BaseUrl = baseUrl,
                Source = NodeAddressSource.EnvOverride,
            };
        }

        internal static NodeAddress ResolveFromImds(HttpMessageHandler handler, TimeSpan timeout)
        {
            try
            {
                using(var client = new HttpClient(handler, false) { Timeout = timeout })
                {
                    string token;

                    // Reuses the client and the session token; a non-success status gives null
                    // instead of throwing, so optional fields such as public-ipv4 just stay null.
                    string GetMetadata(string path)
                    {
                        using(var request = new HttpRequestMessage(HttpMethod.Get, ImdsBaseAddress + "/latest/meta-data/" + path))
                        {
                            request.Headers.Add("X-aws-ec2-metadata-token", token);

                            var response = client.SendAsync(request).GetAwaiter().GetResult();
                            return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().GetAwaiter().GetResult()?.Trim() : null;
                        }
                    }

                    // IMDSv2 flow: a PUT obtains the session token that every metadata GET must
                    // carry; no token means nothing is read.
                    using(var request = new HttpRequestMessage(HttpMethod.Put, ImdsBaseAddress + "/latest/api/token"))
                    {
                        request.Headers.Add("X-aws-ec2-metadata-token-ttl-seconds", "21600");

                        var response = client.SendAsync(request).GetAwaiter().GetResult();

                        if(!response.IsSuccessStatusCode)
                        {
                            return null;
                        }

                        token = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                        if(string.IsNullOrWhiteSpace(token))
                        {
                            return null;
                        }
                    }
                    
                    var localIpv4 = GetMetadata("local-ipv4");

                    // local-ipv4 is the one required field; without it this source reports
                    // nothing.
                    if(string.IsNullOrEmpty(localIpv4))
                    {
                        return null;
                    }

                    var publicIpv4 = GetMetadata("public-ipv4");

                    return new NodeAddress
                    {
                        Address = localIpv4,
                        Source = NodeAddressSource.Imds,
                        InstanceId = GetMetadata("instance-id"),
                        AvailabilityZone = GetMetadata("placement/availability-zone"),
                        PublicAddress = publicIpv4,
                    };
                }
            }
            catch
            {
                // Any failure, including the timeout on a host with no metadata service, means no
                // result here and resolution moves on.
                return null;
            }
        }

        internal static NodeAddress ResolveFromRouteSocket()
        {
            try
            {
                using(var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    // Connecting a UDP socket sends no packet; it only makes the OS choose the
                    // route and bind the local endpoint, whose address is the outbound interface.
                    socket.Connect("8.8.8.8", 65530);

                    var endpoint = socket.LocalEndPoint as IPEndPoint;

                    if(endpoint == null || IPAddress.IsLoopback(endpoint.Address))
                    {
                        return null;
                    }

                    return new NodeAddress
                    {
                        Address = endpoint.Address.ToString(),
                        Source = NodeAddressSource.RouteSocket,
                    };
                }
            }
            catch
            {
                return null;
            }
        }

        internal static NodeAddress ResolveFromPrivateScan()
        {
            try
            {
                // First IPv4 address of the host name that is non-loopback and private, in
                // whatever order DNS returns them.
                var address = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                    .Where(ip => ip.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip) && IsRfc1918(ip))
                    .FirstOrDefault();

                return address == null ? null : new NodeAddress { Address = address.ToString(), Source = NodeAddressSource.PrivateScan };
            }
            catch
            {
                return null;
            }
        }

        static bool IsRfc1918(IPAddress ip)
        {
            var bytes = ip.GetAddressBytes();

            if(bytes.Length != 4)
            {
                return false;
            }

            if(bytes[0] == 10)
            {
                return true;
            }

            if(bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31)
            {
                return true;
            }

            if(bytes[0] == 192 && bytes[1] == 168)
            {
                return true;
            }

            return false;
        }

        static void FillBaseUrl(NodeAddress result, Func<string, string> getEnv, NodeSettings settings)
        {
            // A BaseUrl from an override is kept as given; without an Address there is nothing to
            // build from, so BaseUrl stays null.
            if(!string.IsNullOrEmpty(result.BaseUrl) || string.IsNullOrEmpty(result.Address))
            {
                return;
            }

            result.BaseUrl = $"http://{result.Address}:{GetConfiguredPort(getEnv, settings)}";
        }

        static int GetConfiguredPort(Func<string, string> getEnv, NodeSettings settings)
        {
            // A missing, non-numeric or non-positive value such as "0" falls through to
            // settings.Port, then to DefaultPort.
            if(int.TryParse(getEnv("DORDATEC_NODE_PORT"), out var port) && port > 0)
            {
                return port;
            }

            if(settings?.Port is int settingsPort && settingsPort > 0)
            {
                return settingsPort;
            }

            return DefaultPort;
        }

        static bool DetermineCanPublish(NodeAddressSource source, NodeSettings settings)
        {
            // An explicit RegisterSelf wins either way, even for an Unknown source.
            if(settings?.RegisterSelf is bool registerSelf)
            {
                return registerSelf;
            }

            // Otherwise only configured or metadata addresses publish; addresses guessed from
            // RouteSocket or PrivateScan do not.
            return source == NodeAddressSource.EnvOverride || source == NodeAddressSource.Imds;
        }

        static string FirstNonEmpty(params string[] values)
        {
            return values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
        }

        static string TryGetHost(string baseUrl)
        {
            if(!Uri.TryCreate(baseUrl, UriKind.Absolute, out var uri))
            {
                return null;
            }

            return uri.Host;
        }
    }
}
