using DordaTec.Common.DinkToPdf.Contracts;

namespace DordaTec.Common.DinkToPdf
{
    /// <summary>
    /// One object of the document, a page or a table of contents: its URL or HTML content, with
    /// the web, header, footer and load options that apply to it.
    /// </summary>
    public class ObjectSettings : ISettings
    {
        [WkHtml("page")]
        public string Page { get; set; }
        public string HtmlContent { get; set; }
        public WebSettings WebSettings { get; set; }
        public HeaderSettings HeaderSettings { get; set; }
        public FooterSettings FooterSettings { get; set; }
        public LoadSettings LoadSettings { get; set; }
    }
}
