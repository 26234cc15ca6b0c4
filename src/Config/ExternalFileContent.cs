/*
 * Pairs external config settings with the raw file bytes they describe.
 */
namespace DordaTec.Common.Config
{
  public class ExternalFileContent : IExternalConfig
  {
    public ExternalConfigSettings ExternalConfigSettings { get; set; }
    public byte[] Content { get; set; }
  }
}
