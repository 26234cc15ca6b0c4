/*
 * Process-wide cache that keeps one MemoryCache per resource ID and fills misses from holders
 * registered under a key. A key must be registered before GetCachedData can load anything; an
 * unregistered key yields null. A holder's LoadData may change the lifetime through a ref
 * argument, and null means no expiry. The StopMemoryCaching setting, read once when the singleton
 * is built, makes every read go to the holder. SetCachedData writes directly, and
 * Broadcast_DropCachedData only forwards to the holder.
 */
using System;
using System.Collections.Concurrent;


using DordaTec.Common.Entities;

using Microsoft.Extensions.Caching.Memory;

namespace DordaTec.Common
{
	public class DrMemoryCache
	{
		/// <summary>
		/// Lifetime in seconds, so entries expire after 10 minutes unless a holder changes it.
		/// </summary>
		const int cntDefaultRenewPeriod = 600; // default cache life time

		/// <summary>
		/// The first read constructs the singleton, which also triggers
		/// DordaTecConfigService.GetConfig.
		/// </summary>
		public static DrMemoryCache Default
		{
			get
			{
				if (_default != null)
				{
					return _default;
				}
        lock (_locker)
        {
          if (_default == null)
          {
            _default = new DrMemoryCache();
          }
        }
				return _default;
			}
		}
		private static object _locker = new Object();

		private DrMemoryCache()
		{
			_caches = new ConcurrentDictionary<int, MemoryCache>();
			_holders = new ConcurrentDictionary<string, IDrMemoryCacheHolder>();
			_stopMemoryCaching = DordaTecConfigService.GetConfig().StopMemoryCaching;
		}

		private static DrMemoryCache _default = null;

		/// <summary>
		/// Static, yet created in the private constructor, so it exists only after Default has been
		/// read.
		/// </summary>
		private static ConcurrentDictionary<int, MemoryCache> _caches;

		private ConcurrentDictionary<string, IDrMemoryCacheHolder> _holders;
		static bool _stopMemoryCaching = false;

		/// <summary>
		/// A key already present throws; if two callers race past the check, the loser's TryAdd
		/// fails and it throws instead.
		/// </summary>
		public void Register(IDrMemoryCacheHolder holder, string key)
		{
			try
			{
				IDrMemoryCacheHolder existHolder = null;
				if (_holders.TryGetValue(key, out existHolder))
				{
					throw new DordaTecException("Detect using same key more than once");
				}

				if (!_holders.TryAdd(key, holder))
				{
					throw new DordaTecException("Error to add new holder");
				}
			}
			catch (Exception err)
			{
				Logger.ExceptionLog<DrMemoryCache>(err);
				throw;
			}
		}

		public object GetCachedData(Resource resource, string key)
		{
			try
			{
				int? lifeTime = cntDefaultRenewPeriod;
				// In this mode the MemoryCache is never touched and the loaded result is not
				// stored.
				if (_stopMemoryCaching)
				{
					// Need to cut caching mehanism for testing purposing 
					lifeTime = 1; // needs over 1 second of timespan, due to Microsoft bug which prevents any lifetime under 1 sec
					return LoadFromHolder(resource, key, ref lifeTime);
				}

				// Caching is work
				MemoryCache cache = GetMCByResourceID(resource.ID);

				object data = null;
				// A stored null counts as a miss, so a holder returning null is asked again on the
				// next read.
				if (!cache.TryGetValue(key, out data) || data == null)
				{
					data = LoadFromHolder(resource, key, ref lifeTime);

					// The lifetime is read after the holder ran: if left at 600, the entry expires
					// 600 seconds from now; if set to null, it never expires.
					if (lifeTime != null)
					{
						cache.Set(key, data, new DateTimeOffset(DateTime.Now.AddSeconds(lifeTime.Value)));
					}
					else
					{
						cache.Set(key, data);
					}
				}

				return data;
			}
			catch (Exception err)
			{
				Logger.ExceptionLog<DrMemoryCache>(err);
				throw;
			}
		}

		/// <summary>
		/// Skips holders and ignores StopMemoryCaching; by default an entry lives 600 seconds, and
		/// null means no expiry.
		/// </summary>
		public void SetCachedData(int resourceID, string key, object data, Int32? lifeTimeInSec = cntDefaultRenewPeriod)
		{
			try
			{
				MemoryCache cache = GetMCByResourceID(resourceID);

				if (lifeTimeInSec == null)
				{
					cache.Set(key, data);
				}
				else
				{
					cache.Set(key, data, new DateTimeOffset(DateTime.Now.AddSeconds(lifeTimeInSec.Value)));
				}
			}
			catch (Exception err)
			{
				Logger.ExceptionLog<DrMemoryCache>(err);
				throw;
			}
		}

		/// <summary>
		/// Removes nothing itself; the holder's DisposeCachedData decides what happens, and an
		/// unknown key does nothing.
		/// </summary>
		public void Broadcast_DropCachedData(int resourceID, string key, dynamic prms)
		{
			try
			{
				IDrMemoryCacheHolder holder = GetHolder(key);
				if (holder == null)
				{
					return;
				}

				holder.DisposeCachedData(resourceID, key, prms);
			}
			catch (Exception err)
			{
				Logger.ExceptionLog<DrMemoryCache>(err);
				throw;
			}
		}

		private object LoadFromHolder(Resource resource, string key, ref Int32? refTimeLifeinSeconds)
		{
			IDrMemoryCacheHolder holder = GetHolder(key);
			if (holder == null)
			{
				return null;
			}
			return holder.LoadData(resource, key, null, ref refTimeLifeinSeconds);
		}


		/// <summary>
		/// An unregistered key returns null instead of throwing.
		/// </summary>
		private IDrMemoryCacheHolder GetHolder(string key)
		{
			IDrMemoryCacheHolder holder = null;
			_holders.TryGetValue(key, out holder);
			return holder;
		}

		/// <summary>
		/// Concurrent callers may each create a cache; TryAdd keeps only one, and a losing caller
		/// disposes its own instance and uses the stored one.
		/// </summary>
		private MemoryCache GetMCByResourceID(int resourceID)
		{
			MemoryCache res = null;
			_caches.TryGetValue(resourceID, out res);
			if (res == null)
			{
				res = new MemoryCache(new MemoryCacheOptions());
				if (!_caches.TryAdd(resourceID, res))
				{
					res.Dispose();
					res = _caches[resourceID];
				}
			}
			return res;
		}
	}
}
