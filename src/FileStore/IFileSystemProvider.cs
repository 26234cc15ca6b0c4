using System.Collections.Generic;
using static DordaTec.Common.FileStore.FileHelper;

namespace DordaTec.Common.FileStore
{
    /// <summary>
    /// This interface is for write/read files to physical disks, a cloud or some storage place.
    /// </summary>
    public interface IFileSystemProvider
    {
        FileStatus LastStatus { get; }

        bool Init();

        bool DeleteFile(string FileKey);

        void RenameFile(string sourceFileKey, string destFileKey);

        /// <summary>
        /// Failures are reported through LastStatus.
        /// </summary>
        IDRWebFile Open(string FileKey, FileOpenMode OpenMode);

        void CopyFile(string sourceFileKey, string destFileKey);

        /// <summary>
        /// Links expire after the given number of seconds; the list form builds one link per key.
        /// </summary>
        List<string> GenerateTemporaryLinks(List<string> fileKeys, int lifeTimeInSeconds);

        string GenerateTemporaryLink(string fileKeys, int lifeTimeInSeconds);

    }
}
