/*
 * Checks the node registry kept in a local Redis server and the resolver that finds the newest
 * back-office node. Each node is stored as a JSON string key with a TTL under its environment and
 * role, and listed in a sorted set per role scored by last heartbeat time in Unix seconds. Write
 * and Remove set up and clean those keys directly, so tests can add fresh, stale or malformed
 * nodes beside the process's own registry. The process-wide registry, its Redis field and the
 * current address are shared state, so tests restore what they swap. Pure static rules
 * (environment codes, freshness, filtering, selection) are checked without Redis.
 */
using DordaTec.Common.Nodes;
using Newtonsoft.Json;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;

namespace DordaTec.Common.Tests
{
    public class RegistryTests
    {
        static readonly IDatabase Db;

        // Explicit, so the keys are cleaned before a test (and so the registry) runs.
        static RegistryTests()
        {
            Db = ConnectAndClean();
        }

        /// <summary>
        /// Removes what earlier runs left under the tests' key prefixes before the registry starts.
        /// </summary>
        static IDatabase ConnectAndClean()
        {
            var connection = ConnectionMultiplexer.Connect("127.0.0.1:6379");
            var db = connection.GetDatabase();
            // Only keys under the test prefixes are scanned and deleted, so other data on the
            // server is left alone.
            foreach (var key in connection.GetServer("127.0.0.1:6379").Keys(pattern: "dw:test*"))
            {
                db.KeyDelete(key);
            }
            return db;
        }

        /// <summary>
        /// Start times count back from one fixed instant, so fewer minutesAgo means a newer node;
        /// the base URL is built from the ID.
        /// </summary>
        static ServerNode Node(string id, string role, double minutesAgo, string zone = null, params string[] capabilities) => new ServerNode
        {
            NodeId = id, Role = role, BaseUrl = $"http://{id}:5000", AvailabilityZone = zone,
            Capabilities = capabilities.ToList(), StartedAtUtc = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc).AddMinutes(-minutesAgo)
        };

        static void Write(ServerNode node, string env = "test", long? score = null, string value = null)
        {
            // Mirrors the registry's key layout: a node key with a two-minute TTL and a membership
            // in the role's sorted set. value replaces the JSON, so empty or broken entries can be
            // written.
            Db.StringSet($"dw:{env}:node:{node.Role}:{node.NodeId}", value ?? JsonConvert.SerializeObject(node), TimeSpan.FromMinutes(2));
            // The score is the heartbeat time in Unix seconds, now unless given; an older score
            // makes the node stale.
            Db.SortedSetAdd($"dw:{env}:nodes:{node.Role}", node.NodeId, score ?? DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }

        static void Remove(params ServerNode[] nodes)
        {
            foreach (var node in nodes)
            {
                Db.KeyDelete($"dw:test:node:{node.Role}:{node.NodeId}");
                Db.SortedSetRemove($"dw:test:nodes:{node.Role}", node.NodeId);
            }
        }

        static List<string> Members(string role, string env = "test") => Db.SortedSetRangeByScore($"dw:{env}:nodes:{role}").Select(v => (string)v).ToList();

        /// <summary>
        /// The constructor is not public, so reflection creates a separate registry next to
        /// Default; creating one runs its registration, as the Deregister test shows.
        /// </summary>
        static ServerNodeRegistry NewRegistry() => (ServerNodeRegistry)Activator.CreateInstance(typeof(ServerNodeRegistry), nonPublic: true);

        /// <summary>
        /// Lets tests swap the registry's Redis connection to simulate outages.
        /// </summary>
        static readonly FieldInfo RedisField = typeof(ServerNodeRegistry).GetField("_redis", BindingFlags.NonPublic | BindingFlags.Instance);

        [Fact]
        public void Default_FirstHeartbeatWritesNodeAndIndex_AndResolvesTheBOUrl()
        {
            var registry = ServerNodeRegistry.Default;

            // Keys were cleaned at type load, so the only erp-api member is the ID written by
            // Default's first heartbeat.
            string id = Assert.Single(Members("erp-api"));
            var own = JsonConvert.DeserializeObject<ServerNode>(Db.StringGet($"dw:test:node:erp-api:{id}"));
            Assert.Equal(("erp-api", "127.0.0.1", "http://127.0.0.1:5400", (int?)3), (own.Role, own.Address, own.BaseUrl, own.ServerId));
            Assert.Equal(new[] { "broadcast-peer", "audit" }, own.Capabilities);
            // The node key's TTL is between 1 and 30 seconds, far shorter than the two minutes the
            // test helper uses.
            Assert.InRange(Db.KeyTimeToLive($"dw:test:node:erp-api:{id}").Value.TotalSeconds, 1, 30);
            Assert.InRange(Db.SortedSetScore("dw:test:nodes:erp-api", id).Value, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            Assert.Contains(registry.GetNodes(), n => n.NodeId == id);

            // With no bo-api node registered, the path is built from the configured address and
            // port 5481.
            Assert.Equal("http://127.0.0.1:5481/StoreDataProtectionInfo", ServerUrlGenerator.StoreDataProtectionInfo_Path);
            var older = Node("bo-older", "bo-api", 5);
            var newest = Node("bo-newest", "bo-api", 1);
            Write(older);
            Write(newest);
            try
            {
                // Once bo-api nodes exist, the newest by start time (one minute ago beats five)
                // supplies the base URL.
                Assert.Equal("http://bo-newest:5000/GetAllDataProtectionInfos", ServerUrlGenerator.GetAllDataProtectionInfos_Path);
            }
            finally
            {
                Remove(older, newest);
            }
            // After the nodes are removed, the path falls back to the configured address again.
            Assert.Equal("http://127.0.0.1:5481/GetAllDataProtectionInfos", ServerUrlGenerator.GetAllDataProtectionInfos_Path);
        }

        [Fact]
        public void GetNodesAndPick_ByRoleAndCapability_NewestFirst_StaleLeftOutAndPruned()
        {
            var registry = ServerNodeRegistry.Default;
            var nodes = new[]
            {
                Node("rm-old", "reports-manager", 10, null, "pdf"),
                Node("rm-new-b", "reports-manager", 1, null, "pdf"),
                Node("rm-new-a", "reports-manager", 1),
                Node("web-parts", "erp-web", 20, null, "reports-parts"),
            };
            var stale = Node("rm-stale", "reports-manager", 0, null, "pdf");
            foreach (var node in nodes)
            {
                Write(node);
            }
            // A heartbeat 60 seconds old puts this node outside the freshness window even though
            // its key still exists and it started most recently.
            Write(stale, score: DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60);
            try
            {
                // Results are sorted by ID here because only membership is checked; the stale node
                // is absent.
                Assert.Equal(new[] { "rm-new-a", "rm-new-b", "rm-old" }, registry.GetNodes("reports-manager").Select(n => n.NodeId).OrderBy(n => n));
                Assert.Equal(new[] { "rm-new-b", "rm-old" }, registry.GetNodes("reports-manager", "pdf").Select(n => n.NodeId).OrderBy(n => n));
                Assert.Equal("web-parts", Assert.Single(registry.GetNodes(capability: "reports-parts")).NodeId);
                // Reading the role also removed the stale member from the sorted set.
                Assert.Null(Db.SortedSetScore("dw:test:nodes:reports-manager", "rm-stale"));

                // rm-new-a and rm-new-b started at the same time; the tie is broken by lower node
                // ID, as SelectPreferred shows below.
                Assert.Equal("http://rm-new-a:5000", registry.PickBaseUrlForRole("reports-manager"));
                // Only rm-new-b and rm-old have "pdf", and rm-new-b started later.
                Assert.Equal("http://rm-new-b:5000", registry.PickBaseUrl("pdf"));
                // The capability alone finds the node; RoleForCapability maps "reports-parts" to
                // erp-web.
                Assert.Equal("web-parts", registry.PickNode("reports-parts").NodeId);
                Assert.Null(registry.PickNode("no-such-capability"));
            }
            finally
            {
                Remove(nodes);
                Remove(stale);
            }
        }

        [Fact]
        public void GetNodes_ServesTheLastGoodListWhenRedisIsDownOrAReadFails()
        {
            var registry = ServerNodeRegistry.Default;
            var node = Node("rm-cached", "reports-manager", 1);
            Write(node);
            // This successful read stores the list as the last good result for the role before the
            // node is removed.
            Assert.Single(registry.GetNodes("reports-manager"));
            Remove(node);

            var live = RedisField.GetValue(registry);
            // Connected, but Redis stops answering: the read times out.
            var stalled = new RegistryRedisConnection("127.0.0.1:6379,syncTimeout=200");
            stalled.Connect();
            RedisField.SetValue(registry, stalled);
            try
            {
                Db.Execute("CLIENT", "PAUSE", 1000);
                // The timed-out read returns the cached list, though the node no longer exists in
                // Redis.
                Assert.Equal("rm-cached", Assert.Single(registry.GetNodes("reports-manager")).NodeId);

                // A connection to a port with nothing listening is the "Redis is down" case; it
                // also returns the cached list.
                RedisField.SetValue(registry, new RegistryRedisConnection("127.0.0.1:1"));
                Assert.Equal("rm-cached", Assert.Single(registry.GetNodes("reports-manager")).NodeId);
                // A role never read successfully has no cache, so it gives an empty list.
                Assert.Empty(registry.GetNodes("pdfsigner"));
            }
            finally
            {
                RedisField.SetValue(registry, live);
            }
            // With the live connection back, the fresh read shows the node is gone.
            Assert.Empty(registry.GetNodes("reports-manager"));
        }

        [Fact]
        public void Deregister_RemovesTheNodeAndStopsHeartbeats_AndAReadOnlyNodeWritesNothing()
        {
            var before = Members("erp-api");
            var registry = NewRegistry();
            string id = Assert.Single(Members("erp-api").Except(before));

            registry.Deregister();
            // A heartbeat after Deregister must not register the node again.
            typeof(ServerNodeRegistry).GetMethod("WriteHeartbeat", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(registry, null);

            Assert.Equal(before, Members("erp-api"));
            Assert.False(Db.KeyExists($"dw:test:node:erp-api:{id}"));

            var stale = Node("rm-stale-ro", "reports-manager", 0);
            Write(stale, score: DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60);
            // With publishing turned off, a new registry only reads: it adds no erp-api member and
            // does not prune stale entries.
            NodeAddressProvider.Current.CanPublish = false;
            try
            {
                var readOnly = NewRegistry();
                Assert.Equal(before, Members("erp-api"));
                Assert.Equal(before, readOnly.GetNodes("erp-api").Select(n => n.NodeId));
                // The stale node is still excluded from results.
                Assert.Empty(readOnly.GetNodes("reports-manager"));
                // The read-only registry did not remove the stale member from the index.
                Assert.Contains("rm-stale-ro", Members("reports-manager"));
                readOnly.Deregister();
                Assert.Equal(before, Members("erp-api"));
            }
            finally
            {
                NodeAddressProvider.Current.CanPublish = true;
                Remove(stale);
            }
        }

        [Fact]
        public void Rules_EnvCodeFreshnessFilteringAndSelection()
        {
            // Both classes must give the same environment code for the same inputs, so the same
            // cases run against each.
            foreach (Func<string, string, string, string> resolve in new Func<string, string, string, string>[] { ServerNodeRegistry.ResolveEnvCode, BoNodeResolver.ResolveEnvCode })
            {
                Assert.Equal("prod", resolve("Production", null, "m1"));
                // Surrounding spaces are trimmed, and a blank override is ignored.
                Assert.Equal("stg", resolve(" Staging ", " ", "m1"));
                Assert.Equal("sdev", resolve("StagingDev", null, "m1"));
                // A non-blank override wins over the environment name.
                Assert.Equal("custom", resolve("Development", "custom", "m1"));
                // With no environment name, the code is "unknown-" followed by the third argument.
                Assert.Equal("unknown-m1", resolve(null, null, "m1"));
            }

            var entries = new[] { new SortedSetEntry("a", 969), new SortedSetEntry("b", 970), new SortedSetEntry("c", 1000) };
            // With now = 1000 and a 30-second window, scores from 970 upward are fresh: 969 is
            // dropped, 970 is kept.
            Assert.Equal(new[] { "b", "c" }, ServerNodeRegistry.SelectFreshMemberIds(entries, 1000, 30));

            var web = Node("web", "erp-web", 5, null, "reports-parts");
            var bare = Node("bare", "erp-web", 1);
            bare.Capabilities = null;
            // Role matching ignores case; a node with null capabilities is treated as lacking the
            // capability.
            Assert.Equal(new[] { web }, ServerNodeRegistry.FilterNodes(new List<ServerNode> { web, bare }, "ERP-WEB", "reports-parts"));
            // A null list gives an empty result, not an exception.
            Assert.Empty(ServerNodeRegistry.FilterNodes(null, null, null));
            // Lists are read from the cache for each role that has one, in role order; bo-api has
            // none and is skipped.
            Assert.Equal(new[] { web, bare }, ServerNodeRegistry.ReadCachedForRoles(new System.Collections.Concurrent.ConcurrentDictionary<string, List<ServerNode>> { ["erp-web"] = new List<ServerNode> { web, bare } }, new[] { "bo-api", "erp-web" }));

            Assert.Same(web, ServerNodeRegistry.SelectClosestTarget(new List<ServerNode> { web, bare }, "reports-parts"));
            // When no node has the capability, bare, the newer of the two nodes, is chosen.
            Assert.Same(bare, ServerNodeRegistry.SelectClosestTarget(new List<ServerNode> { web, bare }, "none"));
            Assert.Null(ServerNodeRegistry.SelectClosestTarget(new List<ServerNode>(), null));

            var sameStartOtherZone = Node("a-node", "bo-api", 1, "z1");
            var sameStartMyZone = Node("b-node", "bo-api", 1, "z2");
            var newestOtherZone = Node("c-node", "bo-api", 0, "z1");
            // The newest start time wins over a matching zone.
            Assert.Same(newestOtherZone, ServerNodeRegistry.SelectPreferred(new List<ServerNode> { sameStartOtherZone, sameStartMyZone, newestOtherZone }, "z2"));
            // For equal start times, the node in the preferred zone wins, with the zone compared
            // ignoring case.
            Assert.Same(sameStartMyZone, ServerNodeRegistry.SelectPreferred(new List<ServerNode> { sameStartOtherZone, sameStartMyZone }, "Z2"));
            // With equal start times and no preferred zone, the lower node ID wins, whatever the
            // list order.
            Assert.Same(sameStartOtherZone, ServerNodeRegistry.SelectPreferred(new List<ServerNode> { sameStartMyZone, sameStartOtherZone }, null));

            // The capability-to-role mapping is case-sensitive.
            Assert.Equal(("erp-web", (string)null), (ServerNodeRegistry.RoleForCapability("reports-parts"), ServerNodeRegistry.RoleForCapability("Reports-Parts")));
            // These three fixed argument combinations pin the write and heartbeat decisions.
            Assert.Equal((true, false, false), (ServerNodeRegistry.ShouldWrite(true, true), ServerNodeRegistry.ShouldWrite(true, false), ServerNodeRegistry.ShouldHeartbeat(true, true)));
        }

        [Fact]
        public void BoNodeResolver_ReturnsTheNewestLiveBOApiNode()
        {
            Write(Node("bo-a", "bo-api", 5), "test-bo");
            Write(Node("bo-b", "bo-api", 1), "test-bo");
            // These invalid entries started most recently, so the resolver reaching bo-b shows it
            // skips empty values, bad JSON and blank base URLs.
            Write(Node("bo-empty", "bo-api", 0), "test-bo", value: "");
            Write(Node("bo-bad", "bo-api", 0), "test-bo", value: "{not json");
            var noUrl = Node("bo-nourl", "bo-api", 0);
            noUrl.BaseUrl = " ";
            Write(noUrl, "test-bo");

            // bo-b is the newest valid node (one minute ago against five).
            Assert.Equal("http://bo-b:5000", new BoNodeResolver("127.0.0.1:6379", "test-bo").Resolve());
            Assert.Null(new BoNodeResolver("127.0.0.1:6379", "test-none").Resolve());
            // Without a connection string, the resolver returns null rather than throwing.
            Assert.Null(new BoNodeResolver(null, "test-bo").Resolve());
        }
    }
}
