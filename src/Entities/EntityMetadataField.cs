/*
 * Describes one property of an entity class, built by CommonMetadata through reflection. Most
 * members are Computed, so Dapper.Contrib writes only MetadataName, Size, Alias and the base
 * members to the EntityMetadataField table. The Computed members carry attribute data such as
 * audit, encryption and validation settings, plus the reflected PropertyInfo and CLR type.
 */
using DordaTec.Dapper.Contrib.Extensions;
using System;
using System.Reflection;

namespace DordaTec.Common.Entities
{
    [Table("EntityMetadataField")]
    public class EntityMetadataField : BaseEntity
    {
        public EntityMetadataField() : base()
        {
        }
        /// <summary>
        /// MemberwiseClone is shallow, so Property, SystemMetadataField, AuditValue and
        /// FieldBaseType are shared between the copy and the source.
        /// </summary>
        public EntityMetadataField Copy()
        {
            return (EntityMetadataField)this.MemberwiseClone();
        }

        public string MetadataName { get; set; }
        public int Size { get; set; }
        public string Alias { get; set; }
        [Computed]
        public DWFieldAttribute.EnumFieldType FieldType { get; set; }
        [Computed]
        public bool Required { get; set; }
        [Computed]
        public bool Importable { get; set; }
        [Computed]
        public string ResourceKey { get; set; }
        [Computed]
        public bool InBaseEntity { get; set; }
        [Computed]
        public PropertyInfo Property { get; set; }
        [Computed]
        public DataValidator.ValidationType ValidationType { get; set; }
        [Computed]
        public EntityMetadataField SystemMetadataField { get; set; }
        [Computed]
        public bool IsAdditional { get; set; }
        [Computed]
        public bool ForeignKey { get; set; }
        [Computed]
        public bool Computed { get; set; }
        /// <summary>
        /// Returns Name from the base class, so lists and debug views show the property name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Set from Required once the field attributes have been read.
        /// </summary>
        [Computed]
        public bool RequiredInEntity { get; set; }
        [Computed]
        public bool Calculated { get; set; }
        [Computed]
        public bool Encrypted { get; set; }
        [Computed]
        public bool EncryptPresentation { get; set; }
        [Computed]
        public bool AuditSkip { get; set; }
        [Computed]
        public bool ParentID { get; set; }
        [Computed]
        public Type FieldBaseType { get; set; }
        [Computed]
        public string DictionarySourceData { get; set; }
        [Computed]
        public DWAuditClearValueAttribute AuditValue { get; set; }
        [Computed]
        public bool AuditForce { get; set; }
        [Computed]
        public string AuditComparatorType { get; set; }
        [Computed]
        public bool AuditSystem { get; set; }
    }
}
