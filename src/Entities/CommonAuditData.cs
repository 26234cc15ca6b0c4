/*
 * Audit record stored in the AuditData table: an action type, the affected entity by ID and type,
 * an optional parent and a UID. It also has Computed members that Dapper.Contrib leaves out of
 * writes, such as display name, SubData rows, IDs and the source table name. ToString gives the
 * whole record as JSON.
 */
using DordaTec.Common;
using DordaTec.Dapper.Contrib.Extensions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DordaTec.Common.Entities
{
    [Table("AuditData")]
    public class CommonAuditData : BaseEntity
    {
        #region enum 
        /// <summary>
        /// ActionTypeID is written with these numbers, so existing values must keep their numbers.
        /// </summary>
        public enum ActionType
        {
            None = 0,
            Insert = 1,
            Update = 2,
            Delete_Soft = 3,
            Delete_Hard = 4,
            Send = 5,
            Download = 6
        }
        #endregion enum

        /// <summary>
        /// SubData starts as an empty list so callers can add rows without a null check. Its setter
        /// is internal, so outside code can fill the list but not replace it.
        /// </summary>
        public CommonAuditData() : base()
        {
            this.SubData = new List<AuditSubData>();
        }

        #region Properties
        public override string Name { get; set; }
        [Computed]
        public string DisplayName { get; set; }
        public ActionType ActionTypeID { get; set; }
        public string AuditUID { get; set; }
        [Computed]
        public List<AuditSubData> SubData { get; internal set; }
        [Computed]
        public List<int> IDs { get; set; }
        #endregion Properties

        /// <summary>
        /// Json.NET serializes every public property, including the Computed ones such as SubData
        /// and IDs, because it ignores the Dapper attributes.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public int EntityID { get; set; }
        public int EntityType { get; set; }
        public int? ParentID { get; set; }
        [Computed]
        public string SourceTableName { get; set; }
    }
}
