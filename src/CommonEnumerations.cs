/*
 * Numbered choices for sending a phone message as SMS or TTS.
 */
namespace DordaTec.Common
{
  public static class CommonEnumerations
  {
    public enum SendPhoneMessageWay
    {
      SMS = 1,
      TTS = 2,
    }
  }
}
