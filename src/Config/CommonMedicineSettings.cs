/*
 * Settings holder for a database connection string and name, extra properties text, and a cache
 * lifetime in seconds.
 */
namespace DordaTec.Common.Config
{
    public class CommonMedicineSettings
    {
        public string ConnectionString { get; set; }
        public string AdditionalProperties { get; set; }
        public string DBName { get; set; }
        public int CacheLifeTimeInSeconds { get; set; }
    }
}
