/*
 * Three exception types: one carrying a file-store status, one naming a forbidden field, and a
 * not-found exception with the standard constructors.
 */
using DordaTec.Common.FileStore;
using System;

namespace DordaTec.Common.Exceptions
{
    public class DordaTecFileStoreException : Exception
    {
        public FileHelper.FileStatus Status { get; private set; }

        /// <summary>
        /// The message is the enum member name, so FileStatus.FileNotFound gives the message
        /// "FileNotFound".
        /// </summary>
        public DordaTecFileStoreException(FileHelper.FileStatus Status) : base(Status.ToString())
        {
            this.Status = Status;
        }
    }

    public class DordaTecForbiddenDataException : Exception
    {
        /// <summary>
        /// Has a public setter, so it can be changed after construction.
        /// </summary>
        public string FieldName { get; set; }

        public DordaTecForbiddenDataException(string FieldName, string Message) : base(Message)
        {
            this.FieldName = FieldName;
        }
    }

    public class DordaTecNotFoundException : Exception
    {
        public DordaTecNotFoundException()
        {
        }

        public DordaTecNotFoundException(string message) : base(message)
        {
        }

        public DordaTecNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
