namespace DordaTec.Common.Config
{
  public class ExternalConfigSettings
  {
    public enum FileSystemType
    {
      /// <summary>
      /// Values start at 1, so a default 0 matches no member and shows the file system was never
      /// set.
      /// </summary>
      Local = 1,
      S3
    }

    public FileSystemType FileSystem { get; set; }
    /// <summary>
    /// Only meaningful when FileSystem is S3.
    /// </summary>
    public string S3BucketName { get; set; }   // AWS S3 bucket name
    public string S3Region { get; set; }       // AWS S3 region
    public string FileName { get; set; }       // config file name or path
  }
}
