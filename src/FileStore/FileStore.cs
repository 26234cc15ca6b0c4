/*
 * Data types for file import and PDF template output. ContactInformation holds business details
 * and logo placement for a printed page. FileHelper groups the status, open-mode and parser enums
 * and a progress callback. TemplateImportFieldDef describes one column, and TemplateImportFileDef
 * bundles the field lists, delimiter, RTL flag and PDF print settings, including an
 * HtmlToPdfDocument.
 */
using DordaTec.Common;
using DordaTec.Common.Exceptions;
using DordaTec.Common.DinkToPdf;
using System;
using System.Collections.Generic;

namespace DordaTec.Common.FileStore
{
    public class ContactInformation
    {
        /// <summary>
        /// NotSet is 0, so a new ContactInformation starts with no logo position chosen.
        /// </summary>
        public enum EnumLogoPosition
        {
            NotSet = 0,
            UpperSide = 1,
            TopFullWidth = 2
        }
        public int BusinessID { get; set; }
        public int BranchID { get; set; }
        public string BusinessName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string WebSite { get; set; }
        public string LogoSource { get; set; }
        public EnumLogoPosition LogoPosition { get; set; }
        public bool ShowContactInforamtion { get; set; }
        public bool ShowLogo { get; set; }
        public string PractitionerNumber { get; set; }
        public string PractitionerType { get; set; }
    }

    public class FileHelper
    {
        /// <summary>
        /// Byte counts are int, so they range only up to int.MaxValue.
        /// </summary>
        public delegate void FileProgress(int TransferredBytes, int TotalBytes);

        /// <summary>
        /// Member names double as DordaTecFileStoreException messages, so renaming a member changes
        /// the message text.
        /// </summary>
        public enum FileStatus
        {
            /// <summary>
            /// Success is 0, so a default FileStatus reads as Success.
            /// </summary>
            Success = 0,
            UnexpectedError = 1,
            FileNotFound = 2,
            FileExistsAlready = 3,
            AccessDenied = 4,
            WrongSettings = 5,
            FileIsNotOpen = 6,
            BufferIsEmpty = 7,
            IsNotValid = 8,
            FileIsOpenAlready = 9,
            EndOfFile = 10,
            CantOpenParser = 11,
            InvalidData = 12,
            ParserError = 13
        }

        /// <summary>
        /// Define type of file opening
        /// </summary>
        public enum FileOpenMode
        {
            /// <summary>
            /// Values are separate bits, so modes combine with |; for example Read | Write is 3.
            /// Without a Flags attribute, ToString of 3 prints "3".
            /// </summary>
            Read = 0x1,
            Write = 0x2,
            Overwrite = 0x4
        }
        /// <summary>
        /// Undefined is 0 and is the default for an unset parser type.
        /// </summary>
        public enum EnmParserType
        {
            Undefined = 0,
            CSV = 1,
            XLSX = 2,
            PDF = 3
        }
    }
    #region TemplateDocumentModel
    public class TemplateImportFieldDef
    {
        public enum EnmSourceType
        {
            /// <summary>
            /// Value is 0 and is also set explicitly by the constructor.
            /// </summary>
            Value = 0,
            Popup = 1
        }
        public string Name { get; set; }
        public int Position { get; set; }
        public string Format { get; set; }
        public EnmSourceType SourceType { get; set; }
        public string Caption { get; set; }

        public TemplateImportFieldDef()
        {
            SourceType = EnmSourceType.Value;
        }

        /// <summary>
        /// Two independent flags; nothing here stops both from being true.
        /// </summary>
        public bool ForceDirectionLTR { get; set; }
        public bool ForceDirectionRTL { get; set; }

        [Obsolete("Use HtmlAttributes")]
        public string CssClassNames { get; set; }

        [Obsolete("Use HtmlAttributes")]
        public string CssStyle { get; set; }

        /// <summary>
        /// Both dictionaries are left null by the constructor, so readers must check before use.
        /// </summary>
        public IDictionary<string, object> HtmlAttributes { get; set; }
        public IDictionary<string, object> HeaderHtmlAttributes { get; set; }
           
    }
    public class TemplateImportFileDef
    {
        public List<TemplateImportFieldDef> Fields { get; set; }
        public List<TemplateImportFieldDef> SummaryFields { get; set; }
        public string FieldDelimiter { get; set; }
        public bool SkipFirstRow { get; set; }
        /// <summary>
        /// Held as a plain int, so any number is accepted here.
        /// </summary>
        public int ValidationType { get; set; }
        /// <summary>
        /// Support RTL (right to left) text flow?
        /// </summary>
        public bool RTL { get; set; }

        #region PDF Printing Settings
        /// <summary>
        /// Paper Orientation : Portrait or Landscape
        /// </summary>
        public string Orientation { get; set; }

        /// <summary>
        /// Paper Size : A1 to A10 and other types
        /// </summary>
        public string PaperSize { get; set; }

        /// <summary>
        /// HTML Style
        /// </summary>
        public string HTMLStyle { get; set; }

        /// <summary>
        /// Template Header text
        /// </summary>
        public string Header { get; set; }
        /// <summary>
        /// Template Header text1
        /// </summary>
        public string Header1 { get; set; }
        /// <summary>
        /// ContactInformation
        /// </summary>
        public ContactInformation ContactInformation { get; set; }
        /// <summary>
        /// Document Setting for Generatin HTML to PDF.
        /// </summary>
        public HtmlToPdfDocument HtmlToPdfDocument { get; set; }

        #endregion PDF Printing Settings


        /// <summary>
        /// Starts both field lists empty and uses a tab delimiter, with the first row read.
        /// ContactInformation, HtmlToPdfDocument and the print strings stay null.
        /// </summary>
        public TemplateImportFileDef()
        {
            Fields = new List<TemplateImportFieldDef>();
            this.SummaryFields = new List<TemplateImportFieldDef>();
            FieldDelimiter = "\t";
            SkipFirstRow = false;
        }
    }

    #endregion TemplateDocumentModel
}
