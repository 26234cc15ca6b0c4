/*
 * Server-level settings in one flat holder. It covers a server ID and credentials, a mobile
 * suffix, a domain, URLs for the back office, the main server, the scheduling site, support and a
 * tax API, and integer frequencies for statistic refresh, change polling and bundle-info refresh.
 */
namespace DordaTec.Common.Config
{
    public class DordaTecConfigServer
    {
        public int ServerID { get; set; }
        public string ServerUserName { get; set; }
        public string ServerPassword { get; set; }
        public string MobileSuffix { get; set; }
        public string Domain { get; set; }
        public string BOUrl { get; set; }
        public string MainServerUrl { get; set; }
        public int RefreshStatistic_Frequency { get; set; }
        public int GetChanges_Frequency { get; set; }
        public string DoctorServiceCall_Parameters { get; set; }
        public int RefreshBundlesInfo_Frequency { get; set; }
        public string SchedulingOnlineSite { get; set; }
        public string DordatecSupport_Path { get; set; }
        public string DordaTecTaxOpenAPI_URL { get; set; }
    }
}
