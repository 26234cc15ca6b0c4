/*
 * Error shape: a type, a message, a number, a title and a flag to hide the title.
 */
namespace DordaTec.Common
{
  public class DordaTecError
  {
    public ErrorTypes ErrorType { get; set; }
    public string ErrorMessage { get; set; }
    public int ErrorNum { get; set; }
    public bool HideTitle { get; set; }
    public string Title { get; set; }
  }
}
