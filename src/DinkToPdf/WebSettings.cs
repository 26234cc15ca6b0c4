/*
 * Web-rendering options for the PDF conversion, each tagged by WkHtmlAttribute with a key under
 * the "web." prefix. They cover backgrounds, images, JavaScript, intelligent shrinking, minimum
 * font size, print media type, default encoding, a user style sheet and plugins.
 */
namespace DordaTec.Common.DinkToPdf
{
    public class WebSettings
    {
        /// <summary>
        /// The nullable types let each option stay unset rather than forced to false, zero or
        /// empty.
        /// </summary>
        [WkHtmlAttribute("web.background")]
        public bool? Background { get; set; }
        [WkHtmlAttribute("web.loadImages")]
        public bool? LoadImages { get; set; }
        [WkHtmlAttribute("web.enableJavascript")]
        public bool? EnableJavascript { get; set; }
        [WkHtmlAttribute("web.enableIntelligentShrinking")]
        public bool? EnableIntelligentShrinking { get; set; }
        [WkHtmlAttribute("web.minimumFontSize")]
        public int? MinimumFontSize { get; set; }
        [WkHtmlAttribute("web.printMediaType")]
        public bool? PrintMediaType { get; set; }
        [WkHtmlAttribute("web.defaultEncoding")]
        public string DefaultEncoding { get; set; }
        [WkHtmlAttribute("web.userStyleSheet")]
        public string UserStyleSheet { get; set; }
        [WkHtmlAttribute("web.enablePlugins")]
        public bool? enablePlugins { get; set; }

    }
}
