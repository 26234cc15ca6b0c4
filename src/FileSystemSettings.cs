/*
 * Storage settings: a type, a buffer size kept as a string, a bucket, an access key pair, a region
 * and a root.
 */
namespace DordaTec.Common
{
	public class FileSystemSettings
	{
		public string Type { get; set; }
		public string BufferSize { get; set; }
		public string BucketName { get; set; }
		public string AccessKeyId { get; set; }
		public string SecretAccessKey { get; set; }
		public string Region { get; set; }
		public string Root { get; set; }
	}
}
