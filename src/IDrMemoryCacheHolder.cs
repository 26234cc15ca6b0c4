/*
 * Loads cached data for a resource, key and parameters; the lifetime is passed by ref so an
 * implementation can change it.
 */
using DordaTec.Common.Entities;

namespace DordaTec.Common
{
    public interface IDrMemoryCacheHolder
    {
        object LoadData(Resource resource, string key, object prms,ref int? refTimeLifeinSeconds);

        void DisposeCachedData(int resourceID, string key, object prms);
    }
}
