using System.Collections.Generic;

namespace DordaTec.Common.DinkToPdf
{
    /// <summary>
    /// Neither Objects nor GlobalSettings is created here; both stay null until assigned.
    /// </summary>
    public class HtmlToPdfDocument
    {
        /// <summary>
        /// objects tag : Page, TOC index
        /// </summary>
        public List<ObjectSettings> Objects { get; set; }
        /// <summary>
        /// Global Setting : Orientation, PageSize for main document
        /// </summary>
        public GlobalSettings GlobalSettings { get; set; }
    }
}
