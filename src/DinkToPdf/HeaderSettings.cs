/*
 * Holds page-header options for the HTML-to-PDF converter, mirroring the footer type. Each
 * property carries a WkHtml attribute naming its header.* key, and the nullable members can stay
 * unset instead of holding zero or false.
 */
using DordaTec.Common.DinkToPdf.Contracts;

namespace DordaTec.Common.DinkToPdf
{
    public class HeaderSettings : ISettings
    {
        [WkHtml("header.fontSize")]
		public int? FontSize { get; set; }
        [WkHtml("header.fontName")]
		public string FontName { get; set; }
        [WkHtml("header.left")]
		public string Left { get; set; }
        [WkHtml("header.center")]
		public string Center { get; set; }
        [WkHtml("header.right")]
		public string Right { get; set; }
        [WkHtml("header.line")]
		public bool? Line { get; set; }
        [WkHtml("header.spacing")]
		public double? Spacing { get; set; }
        [WkHtml("header.htmlUrl")]
		public string HtmUrl { get; set; }
    }
}
