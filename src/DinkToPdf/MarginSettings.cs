/*
 * Page margins sharing one Unit. The four-argument constructor fills top, right, bottom and left
 * in that order, while the parameterless one leaves every side null.
 */
namespace DordaTec.Common.DinkToPdf
{
    public class MarginSettings
    {
        public MarginSettings() { }
        public MarginSettings(double top, double right, double bottom, double left)
        {
            Top = top;
            Right = right;
            Bottom = bottom;
            Left = left;
        }
        public Unit Unit { get; set; }
        public double? Top { get; set; }
        public double? Bottom { get; set; }
        public double? Left { get; set; }
        public double? Right { get; set; }
    }
}
