/*
 * Upload settings grouped by category. Images, imports and customer documents each get their own
 * FileUploadItem, which holds allowed file types, a maximum size, a chunk size, a multiple-upload
 * flag and thumbnail dimensions.
 */
namespace DordaTec.Common.Config
{
    public class DordaTecConfigFilesUpload
    {
        public FileUploadItem Images { get; set; }
        public FileUploadItem Imports { get; set; }
        public FileUploadItem CustomerDocuments { get; set; }
    }
    public class FileUploadItem
    {
        public string[] FileTypes { get; set; }
        public long MaxFileSize { get; set; }
        public long ChunkSize { get; set; }
        public bool AllowMultipleUpload { get; set; }
        public int ThumbWidth { get; set; }
        public int ThumbHeight { get; set; }
    }
}
