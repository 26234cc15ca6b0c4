/*
 * Plain settings class of string entries naming the importer, the import and audit tasks, and the
 * email and SMS senders.
 */
namespace DordaTec.Common.Config
{
    public class PluginDefinitions
    {
        public string Importer { get; set; }

        public string ImportTask { get; set; }

        public string AuditTask { get; set; }

        public string SenderEmail { get; set; }

        public string SenderSMS { get; set; }
    }
}
