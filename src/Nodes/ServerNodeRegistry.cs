using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using DordaTec.Common.Config;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace DordaTec.Common.Nodes
{
    /// <summary>
    /// Registers this process in the server-node registry (Redis), heartbeats so peers can discover
    /// it, and serves filtered node lists.
    /// </summary>
    public class ServerNodeRegistry
    {
        private const int DefaultHeartbeatSeconds = 30;
        private const int DefaultTtlSeconds = 90;

        private static readonly string[] KnownRoles = new[]
        {
            "erp-web", "erp-api", "bo-api", "bo-engine",
            "reports-manager", "pdfsigner", "taxopen"
        };

        // Advertised role per host, detected from the entry assembly name. Hosts whose assembly name is
        // not listed here advertise a derived lowercase name unless the Role setting is given.
        private static readonly Dictionary<string, string> RoleByAssemblyName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["DordaTec.ERP.UI"] = "erp-web",
            ["DordaTec.ERP.UIAPI"] = "erp-api",
            ["DordaTec.BackOffice.API"] = "bo-api",
            ["DordaTec.BackOffice.Engine"] = "bo-engine",
            ["DordaTec.ReportsManager.Server"] = "reports-manager",
            ["DordaTec.PDFSigner.API"] = "pdfsigner",
            ["DordaTec.TaxOpen.API"] = "taxopen",
        };

        private static ServerNodeRegistry _default;
        private static readonly object _locker = new object();
        public static ServerNodeRegistry Default
        {
            get
            {
                // Double-checked lazy creation: the unlocked read keeps the common path lock-free,
                // and the second check inside the lock ensures only one instance is built.
                if (_default != null)
                    return _default;
                lock (_locker)
                {
                    if (_default == null)
                        _default = new ServerNodeRegistry();
                }

                return _default;
            }
        }

        private readonly string _envCode;   // computed once at startup from ASPNETCORE_ENVIRONMENT + KeyPrefix override
        private readonly string _role;
        private readonly List<string> _capabilities;
        private readonly string _nodeId;
        private readonly string _version;
        private readonly int _heartbeatSeconds;
        private readonly int _ttlSeconds;
        private readonly DateTime _startedAtUtc;
        private readonly bool _enabled;

        // Gates the heartbeat/deregister writes and the index prune only; reads via GetNodes work either way.
        // True only when the registry is enabled AND NodeAddressProvider.CanPublish.
        private readonly bool _canWrite;
        private readonly RegistryRedisConnection _redis;
        private Timer _heartbeatTimer;
        private volatile bool _stopped;
        private readonly object _heartbeatLocker = new object();

        // Last good node list per role, served when Redis is unavailable or a read fails.
        // Lives for the process lifetime only.
        private readonly ConcurrentDictionary<string, List<ServerNode>> _cachedNodesByRole = new ConcurrentDictionary<string, List<ServerNode>>();

        private ServerNodeRegistry()
        {
            // Resolve all configuration to plain locals first.
            NodeSettings settings    = NodeRegistryConfig.GetNodeSettings();
            string redisHostAndPort  = NodeRegistryConfig.GetRedisHostAndPort();

            _startedAtUtc = DateTime.UtcNow;
            _role = ResolveRole(settings);
            _capabilities = ResolveCapabilities(settings);
            // Zero, negative or missing settings fall back to the defaults, which keep the TTL at
            // three heartbeat intervals so a single missed beat does not drop the node.
            _heartbeatSeconds = (settings?.HeartbeatSeconds > 0) ? settings.HeartbeatSeconds : DefaultHeartbeatSeconds;
            _ttlSeconds = (settings?.TtlSeconds > 0) ? settings.TtlSeconds : DefaultTtlSeconds;
            _version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version?.ToString();
            _envCode = ResolveEnvCode(Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT"), settings?.KeyPrefix, Environment.MachineName);
            // The ticks suffix makes each process start a distinct node id, so a restarted host
            // never overwrites or deletes the entry of its previous run.
            _nodeId = $"{NodeAddressProvider.Current.InstanceId ?? Environment.MachineName}-{_role}-{_startedAtUtc.Ticks}";

            // Configured-off (no Redis endpoint, or Enabled = false): stay disabled without
            // constructing a Redis connection and without starting the heartbeat timer. A read-only
            // instance (CanPublish=false) gets no heartbeat timer either.
            _enabled = !string.IsNullOrWhiteSpace(redisHostAndPort) && (settings == null || settings.Enabled != false);
            // Writing needs both the enable gate and the address provider's permission to publish;
            // reads depend only on the enable gate.
            _canWrite = ShouldWrite(_enabled, NodeAddressProvider.Current.CanPublish);

            if (_enabled)
            {
                _redis = new RegistryRedisConnection(redisHostAndPort);
                _redis.Connect();
            }

            if (!_canWrite)
            {
                Logger.Log<ServerNodeRegistry>($"{nameof(ServerNodeRegistry)}: not publishing (enabled={_enabled}, canPublish={NodeAddressProvider.Current.CanPublish}); running read-only.", LogLevel.Warning);
            }
            else
            {
                // First heartbeat synchronously so the node is discoverable as soon as the host is up,
                // then keep it alive in the background.
                WriteHeartbeat();

                _heartbeatTimer = new Timer(_ =>
                {
                    // Checked on every tick because Deregister can stop the node while the timer
                    // keeps firing.
                    if (ShouldHeartbeat(_canWrite, _stopped))
                        WriteHeartbeat();
                }, null, TimeSpan.FromSeconds(_heartbeatSeconds), TimeSpan.FromSeconds(_heartbeatSeconds));

                // Removes the node at once on a clean exit instead of leaving it listed until its
                // TTL runs out.
                AppDomain.CurrentDomain.ProcessExit += (s, e) => Deregister();
            }

            // Plug BO URL resolution into the shared URL generator.
            ServerUrlGenerator.BOUrlResolver = () => PickBaseUrlForRole("bo-api");
        }

        public ServerNode PickNode(string capability)
        {
            try
            {
                // A capability with no owning role searches every known role, then keeps only the
                // nodes that advertise the capability.
                var candidates = GetNodes(RoleForCapability(capability), capability);
                return SelectPreferred(candidates, NodeAddressProvider.Current.AvailabilityZone);
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<ServerNodeRegistry>(ex);
                // Any failure yields null, so callers must handle having no node rather than an
                // exception.
                return null;
            }
        }

        public string PickBaseUrl(string capability) => PickNode(capability)?.BaseUrl;

        // Capability -> owning-role map. A capability without a single owning role returns null, so
        // all known roles are searched. 'reports-parts' is owned by erp-web.
        internal static string RoleForCapability(string capability)
        {
            // Exact, case-sensitive match; every other capability has no owning role.
            if (capability == "reports-parts")
                return "erp-web";
            return null;
        }

        // Peer ranking: newest startup epoch first, preferring the caller's AZ when known,
        // then NodeId ordinal for determinism.
        internal static ServerNode SelectPreferred(List<ServerNode> candidates, string myAvailabilityZone)
        {
            if (candidates == null || candidates.Count == 0)
                return null;
            bool hasZone = !string.IsNullOrEmpty(myAvailabilityZone);
            // Startup time outranks zone, so a newer node in another zone beats an older node in
            // the caller's zone; the zone only breaks ties between equal start times.
            return candidates
                .OrderByDescending(n => n.StartedAtUtc)
                .ThenByDescending(n => hasZone && string.Equals(n.AvailabilityZone, myAvailabilityZone, StringComparison.OrdinalIgnoreCase))
                .ThenBy(n => n.NodeId, StringComparer.Ordinal)
                .First();
        }

        public string PickBaseUrlForRole(string role)
        {
            try
            {
                var candidates = GetNodes(role);
                return SelectPreferred(candidates, NodeAddressProvider.Current.AvailabilityZone)?.BaseUrl;
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<ServerNodeRegistry>(ex);
                return null;
            }
        }

        /// <summary>
        /// Live nodes, optionally filtered by role and/or capability. Best effort: returns an empty
        /// list rather than throwing so callers degrade cleanly when no nodes are registered.
        /// A failed Redis read serves the last good list from the in-process cache.
        /// </summary>
        public List<ServerNode> GetNodes(string role = null, string capability = null)
        {
            // With no role given, every known role is read, so nodes of roles outside KnownRoles
            // are only found when their role is passed explicitly.
            var roles = (role != null) ? new[] {role} : KnownRoles;
            try
            {
                var db = _enabled ? _redis?.GetDatabase() : null;  // never touch Redis when the enable gate is off
                if (db == null)
                {
                    if (_enabled) // a genuinely unavailable connection, as opposed to the intentional off state
                        Logger.Log<ServerNodeRegistry>($"{nameof(ServerNodeRegistry)}: Redis unavailable, serving cached node list.", LogLevel.Warning);
                    // Also reached when the registry is disabled; the cache is then never filled,
                    // so the result is always empty.
                    return FilterNodes(ReadCachedForRoles(_cachedNodesByRole, roles), null, capability);
                }

                var all = new List<ServerNode>();
                foreach (string r in roles)
                {
                    var freshRole = ReadRoleFromRedis(db, r);
                    // The cache entry for a role is replaced even when the fresh read is empty, so
                    // a role whose nodes all expired stops being served from the cache.
                    _cachedNodesByRole[r] = freshRole;
                    all.AddRange(freshRole);
                }

                return FilterNodes(all, null, capability);
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<ServerNodeRegistry>(ex);
                return FilterNodes(ReadCachedForRoles(_cachedNodesByRole, roles), null, capability);
            }
        }

        // Reads the fresh nodes of one role; a failed read throws, so GetNodes serves the cached list.
        private List<ServerNode> ReadRoleFromRedis(IDatabase db, string role)
        {
            DateTimeOffset now = DateTimeOffset.UtcNow;
            long nowUnixSeconds = now.ToUnixTimeSeconds();
            long cutoff = nowUnixSeconds - _ttlSeconds;
            string zsetKey = NodesZSetKey(role);
            var result = new List<ServerNode>();

            // Only index members scored within the last TTL seconds are fetched; with the
            // default 90 s TTL and now = 1000, members scored 910 or later are read.
            SortedSetEntry[] entries = db.SortedSetRangeByScoreWithScores(zsetKey, cutoff, double.PositiveInfinity);

            // The same cutoff as the range query, applied again in process so the freshness rule
            // lives in one pure, testable place.
            List<string> freshIds = SelectFreshMemberIds(entries, nowUnixSeconds, _ttlSeconds);
            if (freshIds.Count == 0)
                return result;

            var keys = freshIds.Select(id => (RedisKey)NodeKey(role, id)).ToArray();
            // Values whose TTL ran out between the index read and this read come back null and are
            // skipped below.
            RedisValue[] values = db.StringGet(keys);
            foreach (RedisValue v in values)
            {
                if (v.IsNullOrEmpty)
                    continue;
                try
                {
                    var node = JsonConvert.DeserializeObject<ServerNode>((string)v);
                    if (node != null)
                        result.Add(node);
                }
                catch (Exception ex)
                {
                    // A value that fails to deserialize is skipped and logged.
                    Logger.ExceptionLog<ServerNodeRegistry>(ex);
                }
            }

            if (_canWrite) // a non-publishing instance never prunes
            {
                try
                {
                    // Best-effort prune of expired ids from the index (the value keys already self-expire by TTL).
                    db.SortedSetRemoveRangeByScore(zsetKey, double.NegativeInfinity, cutoff - 1);
                }
                catch (Exception ex)
                {
                    Logger.ExceptionLog<ServerNodeRegistry>(ex);
                }
            }

            return result;
        }

        private void WriteHeartbeat()
        {
            // Taken by Deregister too, so a tick that is already writing finishes before the node is
            // deleted, and after Deregister sets the stop flag no tick writes the node back in.
            lock (_heartbeatLocker)
            {
                if (_stopped)
                    return;
                try
                {
                    var db = _redis?.GetDatabase();
                    if (db == null)
                    {
                        Logger.Log<ServerNodeRegistry>($"{nameof(ServerNodeRegistry)}: Redis unavailable, heartbeat skipped.", LogLevel.Warning);
                        return;
                    }

                    var node = BuildDescriptor();

                    // Value with TTL: disappears if we stop heartbeating (crash / hard kill).
                    db.StringSet(NodeKey(_role, _nodeId), JsonConvert.SerializeObject(node), TimeSpan.FromSeconds(_ttlSeconds));
                    // Index entry scored by last-seen unix time so peers can drop stale members.
                    db.SortedSetAdd(NodesZSetKey(_role), _nodeId, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
                }
                catch (Exception ex)
                {
                    Logger.ExceptionLog<ServerNodeRegistry>(ex);
                }
            }
        }

        /// <summary>Remove this node immediately (also wired to the process exit event).</summary>
        public void Deregister()
        {
            // The flag is set under the heartbeat's lock before the delete, so a concurrent
            // heartbeat cannot re-register the node after removal.
            lock (_heartbeatLocker)
                _stopped = true;
            if (!_canWrite) // a non-publishing instance registered nothing, so there is nothing of its own to remove
                return;
            try
            {
                var db = _redis?.GetDatabase();
                if (db == null)
                {
                    Logger.Log<ServerNodeRegistry>($"{nameof(ServerNodeRegistry)}: Deregister skipped for node {_nodeId} (role={_role}) - Redis unavailable (GetDatabase() returned null).", LogLevel.Warning);
                    return;
                }
                db.KeyDelete(NodeKey(_role, _nodeId));
                db.SortedSetRemove(NodesZSetKey(_role), _nodeId);
                // Info: a node deregistering at restart/redeploy/shutdown is normal lifecycle.
                Logger.Log<ServerNodeRegistry>($"{nameof(ServerNodeRegistry)}: deregistered node {_nodeId} (role={_role}).", LogLevel.Information);
            }
            catch (Exception ex)
            {
                Logger.ExceptionLog<ServerNodeRegistry>(ex);
            }
        }

        private ServerNode BuildDescriptor()
        {
            var address = NodeAddressProvider.Current;
            return new ServerNode
            {
                NodeId = _nodeId,
                Role = _role,
                Address = address.Address,
                BaseUrl = address.BaseUrl,
                PublicAddress = address.PublicAddress,
                Capabilities = _capabilities,
                InstanceId = address.InstanceId,
                AvailabilityZone = address.AvailabilityZone,
                ServerId = NodeRegistryConfig.GetServerId(),
                Version = _version,
                StartedAtUtc = _startedAtUtc,
                LastSeenUtc = DateTime.UtcNow
            };
        }

        // Keys: "dw:{env}:nodes:{role}" (index ZSET scored by last-seen) and
        // "dw:{env}:node:{role}:{nodeId}" (JSON value with TTL).
        private string NodesZSetKey(string role) => "dw:" + _envCode + ":nodes:" + role;
        private string NodeKey(string role, string nodeId) => "dw:" + _envCode + ":node:" + role + ":" + nodeId;

        // Key namespace per environment: the KeyPrefix override wins, else a short code for the known
        // ASPNETCORE_ENVIRONMENT values, else a per-machine "unknown-" prefix so nothing is shared by accident.
        internal static string ResolveEnvCode(string aspnetEnvironment, string keyPrefixOverride, string machineName)
        {
            // A non-blank KeyPrefix is used verbatim, so two environments given the same prefix
            // share one key namespace.
            if (!string.IsNullOrWhiteSpace(keyPrefixOverride))
                return keyPrefixOverride;

            switch ((aspnetEnvironment ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "development":
                    return "dev";
                case "stagingdev":
                    return "sdev";
                case "staging":
                    return "stg";
                case "hotfix":
                    return "hf";
                case "production":
                    return "prod";
                default:
                    Logger.Log<ServerNodeRegistry>($"{nameof(ServerNodeRegistry)}: unmapped ASPNETCORE_ENVIRONMENT '{aspnetEnvironment}'; falling back to an unknown- prefix to avoid sharing a namespace.", LogLevel.Error);
                    // The machine name keeps unmapped hosts apart; for example "unknown-" plus the
                    // host name, so two such hosts never see each other.
                    return "unknown-" + machineName;
            }
        }

        internal static bool ShouldWrite(bool enabled, bool canPublish) => enabled && canPublish;

        internal static bool ShouldHeartbeat(bool canWrite, bool stopped) => canWrite && !stopped;

        // Fallback-cache helpers, static so they are testable on their own. Filtering: role
        // ordinal-ignore-case, capability Contains.
        internal static List<ServerNode> ReadCachedForRoles(ConcurrentDictionary<string, List<ServerNode>> cache, IEnumerable<string> roles)
        {
            var result = new List<ServerNode>();
            foreach (var role in roles)
            {
                if (cache.TryGetValue(role, out var list))
                    result.AddRange(list);
            }

            return result;
        }

        internal static List<ServerNode> FilterNodes(List<ServerNode> nodes, string role, string capability)
        {
            IEnumerable<ServerNode> filtered = nodes ?? new List<ServerNode>();
            if (!string.IsNullOrEmpty(role))
                filtered = filtered.Where(n => string.Equals(n.Role, role, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(capability))
                filtered = filtered.Where(n => n.Capabilities != null && n.Capabilities.Contains(capability));
            return filtered.ToList();
        }

        /// <summary>
        /// Nodes that have heart-beat recently (score = last-seen unix time, same rule as
        /// <see cref="GetNodes"/>). A node that dies stops refreshing its score; this filters it out and
        /// `GetNodes`' prune removes it from the index. Pure (entries in, member ids out) so it is unit-testable
        /// without Redis.
        /// </summary>
        internal static List<string> SelectFreshMemberIds(IEnumerable<SortedSetEntry> entries, long nowUnixSeconds, int ttlSeconds)
        {
            long cutoff = nowUnixSeconds - ttlSeconds;
            return entries.Where(e => e.Score >= cutoff).Select(e => (string)e.Element).ToList();
        }

        // Pure node selection: a node with the preferred capability if any, else any node, newest
        // startup first with NodeId tiebreak. The HTTP call is left to the caller.
        internal static ServerNode SelectClosestTarget(List<ServerNode> candidates, string preferredCapability)
        {
            if (candidates == null || candidates.Count == 0)
                return null;

            // A preferred capability that no node has falls through to the newest node overall
            // rather than returning null.
            if (!string.IsNullOrEmpty(preferredCapability))
            {
                var preferred = candidates
                    .Where(n => n.Capabilities != null && n.Capabilities.Contains(preferredCapability))
                    .OrderByDescending(n => n.StartedAtUtc).ThenBy(n => n.NodeId, StringComparer.Ordinal)
                    .ToList();
                if (preferred.Count > 0)
                    return preferred[0];
            }

            return candidates
                .OrderByDescending(n => n.StartedAtUtc).ThenBy(n => n.NodeId, StringComparer.Ordinal)
                .First();
        }

        private static string ResolveRole(NodeSettings settings)
        {
            if (!string.IsNullOrWhiteSpace(settings?.Role))
                return settings.Role;

            string assemblyName = Assembly.GetEntryAssembly()?.GetName()?.Name;
            if (assemblyName != null && RoleByAssemblyName.TryGetValue(assemblyName, out var mapped))
                return mapped;

            // Unmapped assemblies advertise their lowercased name; without an entry assembly the
            // role is "unknown-role".
            return assemblyName?.ToLowerInvariant() ?? "unknown-role";
        }

        // Configured capabilities win; otherwise they are derived from the role and the entry assembly.
        private static List<string> ResolveCapabilities(NodeSettings settings)
        {
            // An empty configured list counts as unset, so the derived capabilities are used
            // instead.
            if (settings?.Capabilities != null && settings.Capabilities.Count > 0)
                return settings.Capabilities;

            // Resolved again rather than passed in, so it gives the same result as the role field
            // only while settings and entry assembly stay unchanged.
            string role = ResolveRole(settings);
            var capabilities = new List<string>();

            // broadcast-peer: hosts that dial/serve the peer broadcast hub.
            if (role == "erp-web" || role == "erp-api" || role == "bo-api" || role == "bo-engine")
                capabilities.Add("broadcast-peer");

            // reports-parts: advertised only by the ERP UI host, which runs delegated report parts.
            if (string.Equals(Assembly.GetEntryAssembly()?.GetName()?.Name, "DordaTec.ERP.UI", StringComparison.OrdinalIgnoreCase))
                capabilities.Add("reports-parts");

            return capabilities;
        }
    }
}
