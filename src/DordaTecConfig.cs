/*
 * Root settings object filled from configuration: a connection string, a log level, scheduler and
 * cache intervals, and nested option groups for plugins, email and SMS, uploads, queues, file
 * storage, ciphers, profiling, broadcasting and portal services. DordaTecConfigService builds one
 * instance and binds it once, so values read from it are those present at the first GetConfig
 * call.
 */
using DordaTec.Common.Config;

using DordaTec.Common.Notification;


namespace DordaTec.Common
{
	/// <summary>
	/// Bound as a whole from configuration by DordaTecConfigService, so property names must match
	/// the JSON or environment keys exactly, including the spelling of Enviroment.
	/// </summary>
	public class DordaTecConfig
	{
		public string Enviroment { get; set; }

		public string ConnectionString { get; set; }

		public string DordaTecDefaultLogLevel { get; set; }

		/// <summary>
		/// Binding only sets keys that exist, so an absent key leaves an int at 0 and a nested
		/// settings object null.
		/// </summary>
		public int TaskSchedulerInterval { get; set; }

		public int MaximumConcurrencyLevel { get; set; }

		public int CacheInterval { get; set; }

		public DordaTecConfigServer DordaTecConfigServer { get; set; }

		public string PluginsFolder { get; set; }

		public PluginDefinitions PluginDefinitions { get; set; }

		public EmailOptions AdminEmailSettings { get; set; }

		public SmsOptions AdminSmsSettings { get; set; }

		public int GetChanges_PendingTimeout { get; set; }

		public DordaTecConfigFilesUpload FilesUpload { get; set; }

		public QueueSettings QueueSettings { get; set; }
		public FileSystemSettings FileSystemSettings { get; set; }

		public CipherSettings CipherSettings { get; set; }

		public AppSettings AppSettings { get; set; }

		/// <summary>
		/// Turn ON/OFF all caching mechanisms
		/// </summary>
		public bool StopMemoryCaching { get; set; }

		/// <summary>
		/// Binds from a section named Miniprofiler, after the property name rather than the type
		/// name.
		/// </summary>
		public MiniProfilerSettings Miniprofiler { get; set; }

		public string SharedDomain { get; set; }
		public string SchedulingOnlinePortalApiUrl { get; set; }

		public int MaxConnectionsPoolSize { get; set; }

		public UDPBroadcastingSettings UDPBroadcastingSettings { get; set; }

		/// <summary>
		/// Binds from a key named GoogleClientSecrets, not ClientSecrets.
		/// </summary>
		public ClientSecrets GoogleClientSecrets { get; set; }
		public PDFSignerSettings PDFSignerSettings { get; set; }

		public PelecardSettings PelecardSettings { get; set; }

		public DoctorOnlinePortalSettings DoctorOnlinePortalSettings { get; set; }

		public DraviNixProxyServerSettings DraviNixProxyServerSettings { get; set; } 

		public AzureAd AzureAd { get; set; }

		/// <summary>
		/// level of parallelism
		/// </summary>
		public int? MaxDegreeOfParallelism { get; set; }

		public CommonMedicineSettings CommonMedicineSettings { get; set; }

		public WhatsAppProxySettings WhatsAppProxySettings { get; set; }
	}
}
