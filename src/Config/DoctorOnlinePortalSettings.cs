/*
 * Settings holder for a database connection string, a database name and an encryption key.
 */
namespace DordaTec.Common.Config
{
    public class DoctorOnlinePortalSettings
    {
        public string ConnectionString { get; set; }
        public string DBName { get; set; }
        public string EncryptKey { get; set; }
    }
}
