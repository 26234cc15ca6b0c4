/*
 * Checks the process-wide memory cache through a holder that counts its loads and records drops.
 * The holder is registered under a cache key; reads go through the cache, which calls the holder
 * only on a miss, separately for each resource ID. Values set by hand replace cached ones, and a
 * broadcast drop reaches the holder registered for that key. The cache is shared by the whole
 * process, so each test uses its own key, because a key can be registered only once.
 */
using DordaTec.Common.Entities;
using System.Collections.Generic;
using Xunit;

namespace DordaTec.Common.Tests
{
    public class MemoryCacheTests
    {
        /// <summary>
        /// Its load result encodes key, resource ID and a running load count, so each assertion
        /// shows whether a value was cached or freshly loaded.
        /// </summary>
        class CountingHolder : IDrMemoryCacheHolder
        {
            public int Loads;
            public List<int> Dropped = new List<int>();

            public object LoadData(Resource resource, string key, object prms, ref int? refTimeLifeinSeconds)
            {
                Loads++;
                return $"{key}:{resource.ID}:{Loads}";
            }

            public void DisposeCachedData(int resourceID, string key, object prms)
            {
                Dropped.Add(resourceID);
            }
        }

        [Fact]
        public void RegisteredHolder_LoadsOncePerResource_ThenServesTheCache()
        {
            var holder = new CountingHolder();
            // Registration is global and permanent for the process, so a second run of this
            // registration in the same process would throw.
            DrMemoryCache.Default.Register(holder, "cache-test");

            Assert.Equal("cache-test:1:1", DrMemoryCache.Default.GetCachedData(new Resource { ID = 1 }, "cache-test"));
            // Same resource ID again: served from the cache, and the load count stays at 1.
            Assert.Equal("cache-test:1:1", DrMemoryCache.Default.GetCachedData(new Resource { ID = 1 }, "cache-test"));
            // A different resource ID is a separate cache entry, so the holder loads again (count
            // 2).
            Assert.Equal("cache-test:2:2", DrMemoryCache.Default.GetCachedData(new Resource { ID = 2 }, "cache-test"));

            // A hand-set value replaces the entry for resource 1 without calling the holder, so
            // Loads stays at 2.
            DrMemoryCache.Default.SetCachedData(1, "cache-test", "set by hand");
            Assert.Equal("set by hand", DrMemoryCache.Default.GetCachedData(new Resource { ID = 1 }, "cache-test"));
            Assert.Equal(2, holder.Loads);

            // A cached null counts as a miss, so the holder loads again.
            DrMemoryCache.Default.SetCachedData(1, "cache-test", null);
            Assert.Equal("cache-test:1:3", DrMemoryCache.Default.GetCachedData(new Resource { ID = 1 }, "cache-test"));

            // Only the holder registered under the key is told to drop; the call for an
            // unregistered key is ignored, so Dropped holds just 2.
            DrMemoryCache.Default.Broadcast_DropCachedData(2, "cache-test", null);
            DrMemoryCache.Default.Broadcast_DropCachedData(2, "no-holder", null);
            Assert.Equal(new[] { 2 }, holder.Dropped);
        }

        [Fact]
        public void Register_SameKeyTwiceThrows()
        {
            DrMemoryCache.Default.Register(new CountingHolder(), "cache-twice");

            Assert.Throws<DordaTecException>(() => DrMemoryCache.Default.Register(new CountingHolder(), "cache-twice"));
        }
    }
}
