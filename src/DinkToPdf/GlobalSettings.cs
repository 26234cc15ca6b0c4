using DordaTec.Common.DinkToPdf.Contracts;

namespace DordaTec.Common.DinkToPdf
{
    /// <summary>
    /// Options of the whole document: colour mode, orientation, paper size and margins. Nullable
    /// types let a value stay unset.
    /// </summary>
    public class GlobalSettings : ISettings
    {
        [WkHtml("colorMode")]
        public ColorMode? ColorMode { get; set; }
        [WkHtml("orientation")]
        public Orientation? Orientation { get; set; }
        [WkHtml("size.paperSize")]
        public string PaperSize { get; set; }
        public MarginSettings Margins { get; set; }
    }
}
