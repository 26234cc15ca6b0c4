/*
 * Page-load options for HTML-to-PDF conversion. Each property carries a WkHtmlAttribute whose name
 * is its setting key under the "load." prefix: credentials, JavaScript delay, zoom, local file
 * access, slow-script and debug flags, load error handling, proxy, headers and cookies.
 */
using DordaTec.Common.DinkToPdf.Contracts;
using System.Collections.Generic;

namespace DordaTec.Common.DinkToPdf
{
    public class LoadSettings : ISettings
    {
        [WkHtmlAttribute("load.username")]
        public string Username { get; set; }
        [WkHtmlAttribute("load.password")]
        public string Password { get; set; }
        /// <summary>
        /// JSDelay, ZoomFactor and the flags below are nullable so each can be left unset instead
        /// of defaulting to zero or false.
        /// </summary>
        [WkHtmlAttribute("load.jsdelay")]
        public int? JSDelay { get; set; }
        [WkHtmlAttribute("load.zoomFactor")]
        public double? ZoomFactor { get; set; }
        [WkHtmlAttribute("load.blockLocalFileAccess")]
        public bool? BlockLocalFileAccess { get; set; }
        [WkHtmlAttribute("load.stopSlowScript")]
        public bool? StopSlowScript { get; set; }
        [WkHtmlAttribute("load.debugJavascript")]
        public bool? DebugJavascript { get; set; }
        [WkHtmlAttribute("load.loadErrorHandling")]
        public ContentErrorHandling? LoadErrorHandling { get; set; }
        [WkHtmlAttribute("load.proxy")]
        public string Proxy { get; set; }
        /// <summary>
        /// Custom headers and cookies are maps from name to value, and RepeatCustomHeaders is a
        /// separate nullable flag.
        /// </summary>
        [WkHtmlAttribute("load.customHeaders")]
        public Dictionary<string, string> CustomHeaders { get; set; }
        [WkHtmlAttribute("load.repeatCustomHeaders")]
        public bool? RepeatCustomHeaders { get; set; }
        [WkHtmlAttribute("load.cookies")]
        public Dictionary<string, string> Cookies { get; set; }

    }
}
