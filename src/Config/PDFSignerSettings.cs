/*
 * Plain settings class holding signing paths, a client-creation path and a main client unique ID.
 */
namespace DordaTec.Common.Config
{
    public class PDFSignerSettings
    {
        public string SignPDF_Path { get; set; }
        public string SignPDF_S3_Path { get; set; }
        public string CreateNewClient_Path { get; set; }
        public string DordaTecMainClient_UniqueID { get; set; }
    }
}
