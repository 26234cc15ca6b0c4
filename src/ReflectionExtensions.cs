/*
 * Reads a named property through reflection and casts it to T; an absent name throws.
 */
namespace DordaTec.Common
{
  public static class ReflectionExtensions
  {
    public static T GetPropertyValue<T>(this object obj, string propertyName)
    {
      return (T)obj.GetType().GetProperty(propertyName).GetValue(obj, null);
    }
  }
}
