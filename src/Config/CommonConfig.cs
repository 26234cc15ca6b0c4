/*
 * Holds shared application settings next to the configuration root they come with; the root is
 * fixed at construction, while every other setting is a plain mutable property.
 */
using Microsoft.Extensions.Configuration;
using System;

namespace DordaTec.Common.Config
{
  public class CommonConfig
  {
    public readonly IConfigurationRoot ConfigurationRoot;

    public CommonConfig(IConfigurationRoot configuration)
    {
      // A null root throws here, so ConfigurationRoot is never null afterwards.
      ConfigurationRoot = configuration ?? throw new ArgumentNullException();
    }

    public bool StopMemoryCaching { get; set; }
    public string BOUrl { get; set; }
    public string DordaTecDefaultLogLevel { get; set; }
    public QueueSettings QueueSettings { get; set; }
    public string AuditTask { get; set; }
    public int? MaxDegreeOfParallelism { get; set; }
  }
}
