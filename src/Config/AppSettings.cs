/*
 * Plain settings holder with two settable strings, Secret and Issuer.
 */
namespace DordaTec.Common.Config
{
    public class AppSettings
    {
        public string Secret { get; set; }
        public string Issuer { get; set; }
    }
}
