/*
 * Checks how a node finds the address and base URL it advertises to others: environment variables
 * win over settings, then settings, then the cloud instance-metadata service. Resolve is given an
 * environment lookup function, settings, an HTTP handler and a timeout, so each test controls
 * every source. Finalize decides CanPublish from the address source and the settings. The fake
 * handler answers metadata paths in-process and records each request with its token headers, so
 * the token handshake order can be checked.
 */
using DordaTec.Common.Nodes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DordaTec.Common.Tests
{
    public class NodeAddressTests
    {
        /// <summary>
        /// Builds an environment lookup from name/value pairs; an unknown name gives null, because
        /// FirstOrDefault returns a default tuple.
        /// </summary>
        static Func<string, string> Env(params (string Name, string Value)[] variables) => name => variables.FirstOrDefault(v => v.Name == name).Value;

        /// <summary>
        /// Answers the instance-metadata requests inside the test process; nothing leaves it.
        /// </summary>
        class ImdsHandler : HttpMessageHandler
        {
            public bool TokenRefused;
            public readonly List<string> Requests = new List<string>();

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                string path = request.RequestUri.AbsolutePath;
                string header(string name) => request.Headers.TryGetValues(name, out var values) ? values.Single() : "-";
                // Each entry records method, path, session token and token TTL header, with "-"
                // for a missing header.
                Requests.Add($"{request.Method} {path} {header("X-aws-ec2-metadata-token")} {header("X-aws-ec2-metadata-token-ttl-seconds")}");
                string body = path switch
                {
                    "/latest/api/token" => TokenRefused ? null : "tok",
                    "/latest/meta-data/local-ipv4" => "10.0.0.5\n",
                    "/latest/meta-data/instance-id" => "i-123",
                    "/latest/meta-data/placement/availability-zone" => "eu-west-1a",
                    _ => null
                };
                return Task.FromResult(body == null ? new HttpResponseMessage(HttpStatusCode.NotFound) : new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body) });
            }
        }

        /// <summary>
        /// Runs resolution through the fake handler with a one-second timeout.
        /// </summary>
        static NodeAddress Resolve(Func<string, string> env, NodeSettings settings) => NodeAddressProvider.Resolve(env, settings, new ImdsHandler(), TimeSpan.FromSeconds(1));

        [Fact]
        public void Current_ComesFromTheNodesSettings()
        {
            var current = NodeAddressProvider.Current;

            // Current is resolved from the test process's configuration and is reported with the
            // EnvOverride source, which lets it publish.
            Assert.Equal(("127.0.0.1", "http://127.0.0.1:5400", NodeAddressSource.EnvOverride, true), (current.Address, current.BaseUrl, current.Source, current.CanPublish));
        }

        [Fact]
        public void Override_EnvironmentWinsOverSettings_AndBaseUrlTakesThePortInOrder()
        {
            var settings = new NodeSettings { Address = "10.0.0.1", Port = 6000 };

            var fromEnv = Resolve(Env(("DORDATEC_NODE_ADDRESS", "10.0.0.9"), ("DORDATEC_NODE_PORT", "7000")), settings);
            Assert.Equal(("10.0.0.9", "http://10.0.0.9:7000", NodeAddressSource.EnvOverride, true), (fromEnv.Address, fromEnv.BaseUrl, fromEnv.Source, fromEnv.CanPublish));

            // Whitespace for the address and a non-numeric port are ignored, so both values fall
            // back to settings.
            var fromSettings = Resolve(Env(("DORDATEC_NODE_ADDRESS", "  "), ("DORDATEC_NODE_PORT", "abc")), settings);
            Assert.Equal(("10.0.0.1", "http://10.0.0.1:6000"), (fromSettings.Address, fromSettings.BaseUrl));

            // Port "0" is not used; with no port in settings the base URL takes 5000.
            Assert.Equal("http://10.0.0.1:5000", Resolve(Env(("DORDATEC_NODE_PORT", "0")), new NodeSettings { Address = "10.0.0.1" }).BaseUrl);

            // With only a base URL in settings, the address is the host taken from it, and the
            // base URL is kept as given, path included.
            var fromBaseUrl = Resolve(Env(), new NodeSettings { BaseUrl = "http://node-a.internal:8080/api" });
            Assert.Equal(("node-a.internal", "http://node-a.internal:8080/api"), (fromBaseUrl.Address, fromBaseUrl.BaseUrl));

            // The base-URL variable replaces only the base URL; the address still comes from
            // settings.
            var envBaseUrl = Resolve(Env(("DORDATEC_NODE_BASEURL", "http://node-b:81")), settings);
            Assert.Equal(("10.0.0.1", "http://node-b:81"), (envBaseUrl.Address, envBaseUrl.BaseUrl));
        }

        [Fact]
        public void CanPublish_RegisterSelfWins_ElseOnlyOverrideOrImds()
        {
            // RegisterSelf = false turns publishing off even though the address came from
            // settings.
            Assert.False(Resolve(Env(), new NodeSettings { Address = "10.0.0.1", RegisterSelf = false }).CanPublish);
            // RegisterSelf = true allows publishing even for an address found by a private scan.
            Assert.True(NodeAddressProvider.Finalize(new NodeAddress { Address = "10.0.0.2", Source = NodeAddressSource.PrivateScan }, Env(), new NodeSettings { RegisterSelf = true }).CanPublish);
            // With no settings, a route-socket address may not publish; per the test name only
            // overrides and the metadata service allow it then.
            Assert.False(NodeAddressProvider.Finalize(new NodeAddress { Address = "10.0.0.2", Source = NodeAddressSource.RouteSocket }, Env(), null).CanPublish);

            // With no address at all the result is Unknown, with no base URL and no publishing.
            var unknown = NodeAddressProvider.Finalize(null, Env(), null);
            Assert.Equal((NodeAddressSource.Unknown, (string)null, false), (unknown.Source, unknown.BaseUrl, unknown.CanPublish));
        }

        [Fact]
        public void Imds_UsesTheSessionToken_ForAddressesInstanceAndZone()
        {
            var handler = new ImdsHandler();

            var resolved = NodeAddressProvider.Resolve(Env(), null, handler, TimeSpan.FromSeconds(1));

            // The trailing newline in the service's local-ipv4 answer is trimmed, and the public
            // address stays null because the fake handler answers that path with 404.
            Assert.Equal(("10.0.0.5", (string)null, "i-123", "eu-west-1a"), (resolved.Address, resolved.PublicAddress, resolved.InstanceId, resolved.AvailabilityZone));
            Assert.Equal((NodeAddressSource.Imds, "http://10.0.0.5:5000", true), (resolved.Source, resolved.BaseUrl, resolved.CanPublish));
            // The first request is a PUT for the session token with a TTL header of 21600 seconds
            // (six hours) and no token yet.
            Assert.Equal("PUT /latest/api/token - 21600", handler.Requests[0]);
            // Every later request carries the token "tok" and no TTL header.
            Assert.All(handler.Requests.Skip(1), r => Assert.EndsWith(" tok -", r));

            // If no token is issued, the metadata service is not used and the result is null.
            Assert.Null(NodeAddressProvider.ResolveFromImds(new ImdsHandler { TokenRefused = true }, TimeSpan.FromSeconds(1)));
        }
    }
}
