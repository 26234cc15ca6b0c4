using System;

namespace DordaTec.Common
{
    /// <summary>
    /// Marks a property for the audit trail; BaseEntity uses Skipped to keep bookkeeping fields
    /// such as ID and CreatedOn out of the audit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DWAuditAttribute : Attribute
    {
        public DWAuditAttribute(bool skipped = false, bool parentID = false, bool force = false, string comparatorType = null, bool system = false)
        {
            Skipped = skipped;
            ParentID = parentID;
            Force = force;
            ComparatorType = comparatorType;
            System = system;
        }

        public bool Skipped { get; set; }

        public bool ParentID { get; set; }
        
        public bool Force { get; set; }
        
        public string ComparatorType { get; set; }
        
        public bool System { get; set; }

    }
    
    [AttributeUsage(AttributeTargets.Property)]
    public class DWAuditClearValueAttribute : Attribute
    {
        /// <summary>
        /// OnValue is taken as object so any constant type can be given (an attribute parameter
        /// cannot be dynamic); it is compared at runtime against the field named by OnField.
        /// </summary>
        public DWAuditClearValueAttribute(string OnField, object OnValue)
        {
            this.OnField = OnField;
            this.OnValue = OnValue;
        }

        public string OnField { get; set; }

        public dynamic OnValue { get; set; }
    }
}
