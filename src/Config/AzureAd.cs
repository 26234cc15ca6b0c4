/*
 * Settings holder for an instance value and sign-in and sign-out callback paths.
 */
namespace DordaTec.Common.Config
{
    public class AzureAd
    {
        public string Instance { get; set; }
        public string CallbackSignIn_Path { get; set; }
        public string CallbackSignOut_Path { get; set; }
    }
}
