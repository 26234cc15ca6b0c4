/*
 * Option enums for PDF conversion: color or grayscale output, content error handling, page
 * orientation and measurement unit. Each member has an explicit value, so reordering members keeps
 * their numbers.
 */
namespace DordaTec.Common.DinkToPdf
{
    public enum ColorMode
    {
        Color = 0,
        Grayscale = 1,
    }

    public enum ContentErrorHandling
    {
        Abort = 0,
        Skip = 1,
        Ignore = 2,
    }

    public enum Orientation
    {
        Landscape = 0,
        Portrait = 1,
    }

    public enum Unit
    {
        Inches = 0,
        Millimeters = 1,
        Centimeters = 2,
    }
}
