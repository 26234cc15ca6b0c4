/*
 * Settings holder: an access and secret key, a region, a main key ID and a local-encryption flag.
 */
namespace DordaTec.Common
{
	public class CipherSettings
	{
		public string AccessKey { get; set; }
		public string SecretKey { get; set; }
		public string Region { get; set; }
		public string MainKeyID { get; set; }
		public bool LocalEncryption { get; set; }
	}
}
