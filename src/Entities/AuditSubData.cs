/*
 * One changed field of an audit record, stored in AuditSubData and linked by AuditDataID, with its
 * previous and new values.
 */
using DordaTec.Dapper.Contrib.Extensions;

namespace DordaTec.Common.Entities
{
    [Table("AuditSubData")]
    public class AuditSubData
    {
        public int AuditDataID { get; set; }
        public string FieldName { get; set; }
        /// <summary>
        /// Computed, so Dapper.Contrib leaves it out of inserts and updates.
        /// </summary>
        [Computed]
        public string DisplayName { get; set; }
        public string PrevData { get; set; }
        public string Data { get; set; }
    }
}
