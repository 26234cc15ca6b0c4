namespace DordaTec.Common
{
	/// <summary>
	/// Bound from the QueueSettings section of configuration.
	/// </summary>
	public class QueueSettings
	{
		public string Region { get; set; }
		public string AccessKey { get; set; }
		public string SecretKey { get; set; }
		public string URL { get; set; }
		public string AWSAccountID { get; set; }
	}
}
