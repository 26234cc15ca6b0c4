/*
 * Reads the registry's settings from JSON files and environment variables through one
 * configuration root that is built lazily and shared by the static accessors. Each accessor logs a
 * failure and returns null, so callers treat broken and missing configuration alike.
 * RegistryRedisConnection wraps the Redis multiplexer for ServerNodeRegistry, which must call
 * Connect before GetDatabase can return a database.
 */
using Microsoft.Extensions.Configuration;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.IO;

namespace DordaTec.Common.Nodes
{
    static class NodeRegistryConfig
    {
        static IConfigurationRoot _configuration;
        static readonly object _locker = new object();

        static IConfigurationRoot Configuration
        {
            get
            {
                // Double-checked lazy build; once set, even to the empty fallback, it is never
                // rebuilt.
                if(_configuration == null)
                {
                    lock(_locker)
                    {
                        if(_configuration == null)
                        {
                            try
                            {
                                var currentEnvironment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");

                                // Later sources override earlier ones, so environment variables
                                // beat every file; the files are looked up in the process working
                                // directory and each is optional.
                                _configuration =
                                    new ConfigurationBuilder()
                                    .SetBasePath(Directory.GetCurrentDirectory())
                                    .AddJsonFile("appsettings.json", optional: true)
                                    .AddJsonFile($"appsettings.{currentEnvironment}.json", optional: true)
                                    .AddJsonFile("hosting.json", optional: true)
                                    .AddEnvironmentVariables()
                                    .Build();
                            }
                            catch(Exception ex)
                            {
                                Logger.ExceptionLog<NodeAddressProvider>(ex);
                                // An empty configuration makes every accessor return null rather
                                // than fail again.
                                _configuration = new ConfigurationBuilder().Build();
                            }
                        }
                    }
                }

                return _configuration;
            }
        }

        internal static NodeSettings GetNodeSettings()
        {
            try
            {
                // Returns null when there is no Nodes section.
                return Configuration.GetSection("Nodes").Get<NodeSettings>();
            }
            catch(Exception ex)
            {
                Logger.ExceptionLog<NodeAddressProvider>(ex);
                return null;
            }
        }

        internal static string GetRedisHostAndPort()
        {
            try
            {
                return Configuration["Redis:Common:HostAndPort"];
            }
            catch(Exception ex)
            {
                Logger.ExceptionLog<NodeAddressProvider>(ex);
                return null;
            }
        }

        internal static int? GetServerId()
        {
            try
            {
                // A missing or non-numeric ServerID gives null, which the node descriptor carries
                // as is.
                return int.TryParse(Configuration["DordaTecConfigServer:ServerID"], out var serverId) ? serverId : (int?)null;
            }
            catch(Exception ex)
            {
                Logger.ExceptionLog<NodeAddressProvider>(ex);
                return null;
            }
        }
    }

    /// <summary>
    /// Nullable fields tell unset apart from a value: a null Port, RegisterSelf or Enabled falls
    /// back to a default or derived value, while HeartbeatSeconds and TtlSeconds treat 0 as unset.
    /// </summary>
    internal class NodeSettings
    {
        public string Role { get; set; }
        public List<string> Capabilities { get; set; }
        public string Address { get; set; }
        public int? Port { get; set; }
        public string BaseUrl { get; set; }
        public string KeyPrefix { get; set; }
        public bool? RegisterSelf { get; set; }
        public int HeartbeatSeconds { get; set; }
        public int TtlSeconds { get; set; }
        public bool? Enabled { get; set; }
    }

    internal class RegistryRedisConnection
    {
        readonly string _hostAndPort;
        ConnectionMultiplexer _connection;

        public RegistryRedisConnection(string hostAndPort)
        {
            _hostAndPort = hostAndPort;
        }

        public void Connect()
        {
            try
            {
                var options = ConfigurationOptions.Parse(_hostAndPort);
                // Lets Connect return a multiplexer even while Redis is unreachable; it reconnects
                // in the background instead of throwing.
                options.AbortOnConnectFail = false;

                _connection = ConnectionMultiplexer.Connect(options);
            }
            catch(Exception ex)
            {
                Logger.ExceptionLog<ServerNodeRegistry>(ex);
            }
        }

        public IDatabase GetDatabase()
        {
            // Null before a successful Connect and while the link is down; every caller checks for
            // null.
            return _connection?.IsConnected == true ? _connection.GetDatabase() : null;
        }
    }
}
