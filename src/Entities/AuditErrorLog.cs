/*
 * Row type for the AuditErrorLog table: a message, its data text and a Proceed flag, plus the
 * BaseEntity members.
 */
using DordaTec.Dapper.Contrib.Extensions;

namespace DordaTec.Common.Entities
{
    [Table("AuditErrorLog")]
    public class AuditErrorLog : BaseEntity
    {
        public string Message { get; set; }
        public string Data { get; set; }
        public bool Proceed { get; set; }       
    }
}
