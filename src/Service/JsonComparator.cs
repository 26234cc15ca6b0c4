/*
 * Compares two objects by serializing both with Json.NET's default settings and comparing the
 * text, so objects of different types with the same public members and values count as equal, and
 * two nulls count as equal.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace DordaTec.Common.Service
{
    public class JsonComparator
    {
        public static string Signature = "JsonComparator";
        public bool IsEqual(object obj1, object obj2)
        {
            if (obj1 == null && obj2 == null) return true;
            if (obj1 == null && obj2 != null) return false;
            if (obj1 != null && obj2 == null) return false;

            return JsonConvert.SerializeObject(obj1) == JsonConvert.SerializeObject(obj2);
        }

        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

    }
}
