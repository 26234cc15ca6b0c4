/*
 * Settings holder for a client ID, client secret and authorized redirect URI.
 */
namespace DordaTec.Common.Config
{
    public class ClientSecrets
    {
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string AuthorizedRedirectURI { get; set; }
    }
}
