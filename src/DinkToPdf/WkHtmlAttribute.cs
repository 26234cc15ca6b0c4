/*
 * Attribute that tags a settings property with its setting key name, at most once per property.
 */
using System;

namespace DordaTec.Common.DinkToPdf
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class WkHtmlAttribute : Attribute
    {
        public WkHtmlAttribute(string name)
        {
            Name = name;
        }
        public string Name { get; }
    }
}
