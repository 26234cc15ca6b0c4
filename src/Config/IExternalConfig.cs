/*
 * Lets types expose the settings that locate an external configuration file.
 */
namespace DordaTec.Common.Config
{
  public interface IExternalConfig
  {
    ExternalConfigSettings ExternalConfigSettings { get; set; }
  }
}
