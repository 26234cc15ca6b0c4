/*
 * The parser is opened against a TemplateImportFileDef, either with a source stream or without
 * one. Read returns rows as string lists. The Write, WriteSummary and WriteFooter groups each take
 * a row as a string list or an object, optionally with an attribute dictionary. The built output
 * is returned as text or bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DordaTec.Common.FileStore
{
    /// <summary>
    /// This interface contains methods for open, read and write files with DordaTec format.
    /// </summary>
    public interface IDRWebFileParser : IDisposable
    {
        /// <summary>
        /// The stream overload reports success as a bool, while the template-only overload at
        /// Open(TemplateImportFileDef) returns nothing.
        /// </summary>
        bool Open(TemplateImportFileDef Template, Stream Stream);

        List<string> Read();

        void Close();

        void Open(TemplateImportFileDef Template);

        #region Write Methods
        void Write(List<string> data);

        void Write(Object data);

        void Write(List<string> data, Dictionary<string, string> attributes);

        void Write(Object data, Dictionary<string, string> attributes);

        /// <summary>
        /// GetContent returns the built output as a string, and GetBinaryContent returns the same
        /// kind of output as bytes.
        /// </summary>
        string GetContent();

        byte[] GetBinaryContent();
        #endregion

        #region Write Summary Methods
        void WriteSummary(Object data);

        void WriteSummary(List<string> data);

        void WriteSummary(Object data, Dictionary<string, string> attributes);

        void WriteSummary(List<string> data, Dictionary<string, string> attributes);
        #endregion

        #region Write Footer Methods
        /// <summary>
        /// Only the footer group also accepts a single plain string.
        /// </summary>
        void WriteFooter(string data);

        void WriteFooter(Object data);

        void WriteFooter(List<string> data);

        void WriteFooter(Object data, Dictionary<string, string> attributes);

        void WriteFooter(List<string> data, Dictionary<string, string> attributes);
        #endregion

        #region OpenXt Methods
        /// <summary>
        /// Returns another IDRWebFileParser opened for the given template.
        /// </summary>
        IDRWebFileParser OpenTable(TemplateImportFileDef Template);
        #endregion
    }
}
