using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordaTec.Common.Nodes
{
    /// <summary>
    /// Best-effort resolver of a live BO API instance's base URL, sourced from the Redis server-node
    /// registry. Fails closed on every error path: never surfaces exceptions, never mutates registry state.
    /// </summary>
    public class BoNodeResolver
    {
        /// <summary>
        /// Empty when the constructor got no Redis host or the connect call threw; Resolve then
        /// returns null.
        /// </summary>
        readonly string _envCode;
        readonly ConnectionMultiplexer _connection;

        /// <summary>
        /// Resolve the registry env segment (dev/sdev/stg/hf/prod) from the ASP.NET Core environment name.
        /// </summary>
        public static string ResolveEnvCode(string aspnetEnvironment, string keyPrefixOverride, string machineName)
        {
            // An explicit prefix wins over the environment mapping and is returned untrimmed.
            if(!string.IsNullOrWhiteSpace(keyPrefixOverride))
            {
                return keyPrefixOverride;
            }

            // Null is treated as empty and matching ignores case and surrounding spaces, so "
            // Staging " maps to "stg".
            switch((aspnetEnvironment ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "development": return "dev";
                case "stagingdev": return "sdev";
                case "staging": return "stg";
                case "hotfix": return "hf";
                case "production": return "prod";
                default:
                    // An unmapped name gets a per-machine prefix, so this node never reads another
                    // environment's role index by accident.
                    Logger.Log<BoNodeResolver>($"BoNodeResolver: unmapped ASPNETCORE_ENVIRONMENT '{aspnetEnvironment}'; falling back to an unknown- prefix to avoid sharing a namespace.", LogLevel.Error);
                    return $"unknown-{machineName}";
            }
        }

        public BoNodeResolver(string redisHostAndPort, string envCode)
        {
            _envCode = envCode;

            // With no host configured, no connection is made and every Resolve call returns null.
            if(string.IsNullOrWhiteSpace(redisHostAndPort))
            {
                return;
            }

            try
            {
                //- AbortOnConnectFail = false is critical: an unreachable Redis MUST NOT throw at construction.
                var options = ConfigurationOptions.Parse(redisHostAndPort);
                // Without this, an unreachable Redis makes Connect throw instead of returning a
                // multiplexer that keeps retrying.
                options.AbortOnConnectFail = false;
                _connection = ConnectionMultiplexer.Connect(options);
            }
            catch(Exception ex)
            {
                Logger.ExceptionLog<BoNodeResolver>(ex);
            }
        }

        /// <summary>
        /// Returns the BaseUrl of the most recently started BO node, or null if Redis is unreachable, the
        /// role is empty, or no live node is found. Never throws or mutates registry state.
        /// </summary>
        public string Resolve()
        {
            try
            {
                // Covers both a missing connection and one that has not connected yet; no command
                // is sent in either case.
                if(_connection?.IsConnected != true)
                {
                    return null;
                }

                var database = _connection.GetDatabase();
                // The role index is a sorted set of node ids; each id's payload lives under a
                // separate per-node key.
                var roleIndexKey = $"dw:{_envCode}:nodes:bo-api";

                // The whole set is read in score order, so the order here does not decide which
                // node is returned.
                var memberIds = database.SortedSetRangeByScore(roleIndexKey);
                if(memberIds.Length == 0)
                {
                    return null;
                }

                var nodeKeys = memberIds.Select(id => (RedisKey)$"dw:{_envCode}:node:bo-api:{id}").ToArray();
                // One batched read for all node keys; an expired node key comes back empty and is
                // skipped.
                var payloads = database.StringGet(nodeKeys);

                var candidates = new List<BoNode>();

                foreach(var payload in payloads)
                {
                    if(payload.IsNullOrEmpty)
                    {
                        continue;
                    }

                    try
                    {
                        // One malformed payload is logged and skipped, so it cannot hide the other
                        // candidates.
                        var node = JsonConvert.DeserializeObject<BoNode>(payload);

                        if(node == null || string.IsNullOrWhiteSpace(node.BaseUrl))
                        {
                            continue;
                        }

                        candidates.Add(node);
                    }
                    catch(Exception ex)
                    {
                        Logger.ExceptionLog<BoNodeResolver>(ex);
                    }
                }

                // Picks the largest StartedAtUtc; equal start times are broken by ordinal NodeId
                // so every caller picks the same node.
                var newest = candidates
                    .OrderByDescending(n => n.StartedAtUtc)
                    .ThenBy(n => n.NodeId, StringComparer.Ordinal)
                    .FirstOrDefault();

                return newest?.BaseUrl;
            }
            catch(Exception ex)
            {
                Logger.ExceptionLog<BoNodeResolver>(ex);
                return null;
            }
        }

        /// <summary>
        /// Only the fields this resolver needs; any other JSON properties in the payload are
        /// ignored.
        /// </summary>
        class BoNode
        {
            public string NodeId { get; set; }
            public string BaseUrl { get; set; }
            public DateTime StartedAtUtc { get; set; }
        }
    }
}
