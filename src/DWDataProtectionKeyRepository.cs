using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;

namespace DordaTec.Common
{
	/// <summary>
	/// Data Protection key store kept on the central server rather than on local disk.
	/// </summary>
	public class DWDataProtectionKeyRepository : IXmlRepository
	{
		public IReadOnlyCollection<XElement> GetAllElements()
		{
			List<XElement> result = new List<XElement>();
			try
			{
				using (HttpClient httpClient = new HttpClient())
				{
          httpClient.BaseAddress = new Uri(ServerUrlGenerator.GetAllDataProtectionInfos_Path);

					var postTask = httpClient.PostAsync(httpClient.BaseAddress, new StringContent("", Encoding.UTF8, "application/json"));
					// Blocks on the async call; any HTTP or network failure is logged and
					// rethrown.
					HttpResponseMessage httpResponseMessage = postTask.Result;
					// A non-success status is logged and thrown, so Data Protection does not take it for
					// an empty key store and make a new key.
					if (httpResponseMessage.IsSuccessStatusCode)
					{
						result = JsonConvert.DeserializeObject<List<XElement>>(httpResponseMessage.Content.ReadAsStringAsync().Result);
					}
          else
          {
            Logger.Log<DWDataProtectionKeyRepository>("Getting protection data is failed", LogLevel.Error);
            httpResponseMessage.EnsureSuccessStatusCode();
          }
				}

        return new ReadOnlyCollection<XElement>(result);
      }
			catch (Exception err)
			{
				Logger.Log<DWDataProtectionKeyRepository>("Error to get Data Protection Keys", LogLevel.Error);
				Logger.ExceptionLog<DWDataProtectionKeyRepository>(err);
				throw;
			}
		}

		/// <summary>
		/// Sends the key XML and friendly name as JSON; a non-success status throws like any other
		/// failure, so a key that was not stored is not used.
		/// </summary>
		public void StoreElement(XElement element, string friendlyName)
		{
			try
			{
				dynamic prms = new ExpandoObject();
				prms.Element = element;
				prms.Key = friendlyName;

				using (HttpClient httpClient = new HttpClient())
        {
          httpClient.BaseAddress = new Uri(ServerUrlGenerator.StoreDataProtectionInfo_Path);
					var postTask = httpClient.PostAsync(httpClient.BaseAddress, new StringContent(JsonConvert.SerializeObject(prms), Encoding.UTF8, "application/json"));
					HttpResponseMessage httpResponseMessage = postTask.Result;
					httpResponseMessage.EnsureSuccessStatusCode();
				}
			}
			catch (Exception err)
			{
				Logger.Log<DWDataProtectionKeyRepository>("Error to save Data Protection Keys", LogLevel.Error);
				Logger.ExceptionLog<DWDataProtectionKeyRepository>(err);
				throw;
			}
		}
	}
}
