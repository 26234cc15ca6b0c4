using System;

namespace DordaTec.Common
{
	/// <summary>
	/// Builds the BO server's URLs. The base URL is BOUrlResolver's answer when it gives one (the
	/// server-node registry sets it), else DordaTecConfigServer.BOUrl from configuration.
	/// </summary>
	public static class ServerUrlGenerator
	{
		public static Func<string> BOUrlResolver { get; set; }

		public static string GetAllDataProtectionInfos_Path => BOUrl + "/GetAllDataProtectionInfos";

		public static string StoreDataProtectionInfo_Path => BOUrl + "/StoreDataProtectionInfo";

		private static string BOUrl
		{
			get
			{
				string url = BOUrlResolver?.Invoke();
				return string.IsNullOrEmpty(url) ? DordaTecConfigService.GetConfig().DordaTecConfigServer?.BOUrl : url;
			}
		}
	}
}
