/*
 * Lazily builds one process-wide configuration and one bound DordaTecConfig, both held in static
 * fields. MiniProfilerSettings is a pair of flags bound under DordaTecConfig.Miniprofiler.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyModel;

namespace DordaTec.Common
{
	public class MiniProfilerSettings
	{
		public bool Enabled { get; set; }

		public bool Shown { get; set; }
	}

	public class DordaTecConfigService
	{
		private static volatile DordaTecConfig _instance;
		private static object _syncRoot = new Object();
		private static volatile IConfigurationRoot _configuration;

		private DordaTecConfigService() { }

		/// <summary>
		/// Calls GetConfig first so that _configuration is built before it is returned.
		/// </summary>
		public static IConfiguration GetConfiguration()
		{
			GetConfig();
			return _configuration;
		}

		

		/// <summary>
		/// Double-checked locking, so only the first caller builds the configuration and later
		/// callers skip the lock.
		/// </summary>
		public static DordaTecConfig GetConfig()
		{
      if (_instance == null)
      {
        lock (_syncRoot)
        {
          if (_instance == null)
          {
            DordaTecConfig instance = new DordaTecConfig();

            // The environment's file is required only when the variable names an environment; when
            // it is unset, as in production, the other sources are read alone.
            var environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
            // Later sources override earlier ones: environment variables win over hosting.json,
            // which wins over the environment file, which wins over appsettings.json.
            var builder = new ConfigurationBuilder()
              .SetBasePath(System.IO.Directory.GetCurrentDirectory())
              .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
              .AddJsonFile($"appsettings.{environment}.json", optional: string.IsNullOrEmpty(environment))
              .AddJsonFile("hosting.json", optional: true)
              .AddEnvironmentVariables();

            _configuration = builder.Build();

            // Bound once; reloadOnChange can update _configuration later, but this object keeps
            // its first values.
            _configuration.Bind(instance);

            // Published only after binding, so other threads never see a half-filled instance.
            _instance = instance;
          }
        }
      }

      return _instance;
    }
	}
}
