/*
 * Builds and caches metadata about entity classes by reflection. CommonEntityMetadata describes
 * one table, and CommonMetadata<EMD> keeps one instance per type name in a ConcurrentDictionary.
 * Init or the assembly constructor only records the source assembly. FillEntities then scans that
 * assembly and the one holding Resource for BaseEntity types, building each entry through
 * GetEntityMetadata, GenerateFieldsInfoFromClass and FillAttributedProperties. The indexer looks
 * an entry up by type name and falls back to table name.
 */
using DordaTec.Common.Exceptions;
using DordaTec.Dapper.Contrib.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DordaTec.Common.Entities
{
    public class CommonEntityMetadata
    {
        #region ctor
        public CommonEntityMetadata()
        {
        }

        /// <summary>
        /// Fields is reset first, so a null source leaves an empty list and keeps TableName and
        /// TypeName unchanged. Each field is copied through Copy, so the lists are separate but
        /// reference members stay shared. ResourceKey is not copied, and source.Fields must be
        /// non-null.
        /// </summary>
        public void CopyFrom(CommonEntityMetadata source)
        {
            Fields = new List<EntityMetadataField>();
            if (source == null)
            {
                return;
            }
            TableName = source.TableName;
            TypeName = source.TypeName;
            source.Fields.ForEach(f => this.Fields.Add(f.Copy()));
        }

        #endregion ctor

        #region Properties
        public string TableName { get; set; }
        public string TypeName { get; set; }
        public List<EntityMetadataField> Fields { get; set; }
        /// <summary>
        /// Filled from a DWTableAttribute in GetEntityMetadata when the class has one.
        /// </summary>
        [Computed]
        public string ResourceKey { get; set; }
        #endregion Properties
    }
    /// <summary>
    /// The new() constraint lets GetEntityMetadata create EMD instances directly.
    /// </summary>
    public class CommonMetadata<EMD>
        where EMD : CommonEntityMetadata, new()
    {
        #region Attributes
        private Assembly _sourceAssembly;
        /// <summary>
        /// Keyed by the CLR type name; FillEntities replaces the whole dictionary.
        /// </summary>
        private ConcurrentDictionary<string, EMD> entityMetadatas;
        #endregion Attributes

        #region ctor
        public CommonMetadata()
        {
            entityMetadatas = new ConcurrentDictionary<string, EMD>();
        }

        public CommonMetadata(Assembly assembly) : this()
        {
            Init(assembly);
        }
        #endregion ctor

        #region Methods
        /// <summary>
        /// Only stores the assembly, and nothing is scanned until FillEntities runs. Without it,
        /// _sourceAssembly is null and the scan fails.
        /// </summary>
        public void Init(Assembly assembly)
        {
            _sourceAssembly = assembly;
        }
        #endregion Methods

        /// <summary>
        /// Tries an exact type-name key first, then scans the entries for a matching TableName. For
        /// example, "CommonAuditData" hits the key, while "AuditData" is found by the table-name
        /// scan. It returns null when neither matches.
        /// </summary>
        public EMD this[string TypeName]
        {
            get
            {
                try
                {
                    EMD emd = default(EMD);
                    if (this.entityMetadatas != null && this.entityMetadatas.TryGetValue(TypeName, out emd))
                        return emd;
                    emd = this.entityMetadatas.Values.FirstOrDefault(m => m.TableName == TypeName);
                    return emd;
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
            // TryAdd ignores a key that already exists, so the first value stored for a name is
            // kept.
            set
            {
                this.entityMetadatas.TryAdd(TypeName, value);
            }
        }

        /// <summary>
        /// Get All entities into ConcurrentDictionary
        /// </summary>
        public void FillEntities()
        {
            try
            {
                // A fresh dictionary drops any entries added earlier through the indexer setter.
                entityMetadatas = new ConcurrentDictionary<string, EMD>();
                // The filter also matches BaseEntity itself if it is declared in this assembly.
                var types = _sourceAssembly.GetTypes()
                      .Where(t => typeof(BaseEntity).IsAssignableFrom(t));
                foreach (var t in types)
                {

                    entityMetadatas.TryAdd(t.Name, GetEntityMetadata(t));
                }
                // Resource's assembly is scanned second. TryAdd keeps the source-assembly entry
                // when names collide, and if both are the same assembly every type there is
                // skipped as a duplicate.
                var resourceAssembly = typeof(Resource).GetTypeInfo().Assembly;
                var resourceTypes = resourceAssembly.GetTypes()
                      .Where(t => typeof(BaseEntity).IsAssignableFrom(t));
                foreach (var t in resourceTypes)
                {
                    entityMetadatas.TryAdd(t.Name, GetEntityMetadata(t));
                }

            }
            catch (Exception ex)
            {
                // Any exception ends the scan, and the error is logged rather than thrown. Entries
                // added before it stay, so the dictionary can be partial.
                Logger.ExceptionLog<CommonMetadata<EMD>>(ex, 388550, 0, false);
            }

        }

        /// <summary>
        /// Every field is marked Active after the fields are gathered, and ResourceKey is set only
        /// when the DWTableAttribute is present.
        /// </summary>
        private EMD GetEntityMetadata(Type type)
        {
            EMD newMetadata = new EMD()
            {
                TableName = GetTableName(type.Name),
                TypeName = type.Name,
                Fields = GenerateFieldsInfoFromClass(type)
            };
            var resourceKeyTable = type.GetTypeInfo().GetCustomAttribute<DWTableAttribute>();
            if (resourceKeyTable != null)
            {
                newMetadata.ResourceKey = resourceKeyTable.ResourceKey;
            }
            newMetadata.Fields.ForEach(f => f.Active = true);
            return newMetadata;
        }

        /// <summary>
        /// Searches only _sourceAssembly by simple name, and the first match wins. A
        /// Resource-assembly type missing from the source assembly gets its type name even if it
        /// has a Table attribute. A found CommonAuditData yields "AuditData".
        /// </summary>
        private string GetTableName(string TypeName)
        {
            var type = _sourceAssembly.GetTypes()
                        .FirstOrDefault(t1 => t1.Name == TypeName);

            if (type == null)
            {
                return TypeName;
            }
            var typeMetadata = type.GetTypeInfo().GetCustomAttribute<Dapper.Contrib.Extensions.TableAttribute>();
            return typeMetadata != null ? typeMetadata.Name : type.Name;
        }

        private List<EntityMetadataField> GenerateFieldsInfoFromClass(Type type)
        {
            var fieldList = new List<EntityMetadataField>();
            // InBaseEntity is true for any property whose name matches a BaseEntity property,
            // including overrides such as CommonAuditData.Name.
            var baseFields = typeof(BaseEntity).GetProperties();
            // Public instance properties, inherited ones included, so every entity field list also
            // carries the BaseEntity members.
            var properties = type.GetProperties();
            foreach (var p in properties)
            {
                var field = new EntityMetadataField()
                {
                    Name = p.Name,
                    InBaseEntity = baseFields.FirstOrDefault(pp => pp.Name == p.Name) != null,
                    Property = p,
                    MetadataName = type.Name
                };
                FillAttributedProperties(p, ref field);

                fieldList.Add(field);
            }

            return fieldList;
        }
        private void FillAttributedProperties(PropertyInfo Property, ref EntityMetadataField Field)
        {
            #region Dapper.Contrib attributes
            if (Property.GetCustomAttribute<ComputedAttribute>() != null)
            {
                Field.Computed = true;
            }
            #endregion Dapper.Contrib attributes
            var metadataFieldProperties = typeof(EntityMetadataField).GetProperties();
            var atr = Property.GetCustomAttribute<DWFieldAttribute>();
            // Copies each DWFieldAttribute property onto the EntityMetadataField property of the
            // exact same name, skipping names with no counterpart. Reflection SetValue throws if
            // the two types don't fit.
            if (atr != null)
                foreach (var atrProperty in typeof(DWFieldAttribute).GetProperties())
                {
                    var fieldProperty = typeof(EntityMetadataField).GetProperty(atrProperty.Name);
                    if (fieldProperty != null)
                        fieldProperty.SetValue(Field, atrProperty.GetValue(atr));
                }
            #region Encrypted
            var encatr = Property.GetCustomAttribute<DWEncryptedAttribute>();
            if (encatr != null)
            {
                Field.Encrypted = true;
            }
            // The name must be longer than 10 characters and end in "_encrypted", with case
            // ignored. "Phone_Encrypted" (15 chars) matches, but "_encrypted" alone (10) does not.
            if (Field.Name.Length > 10 && Field.Name.Substring(Field.Name.Length - 10).ToLower() == "_encrypted")
            {
                Field.EncryptPresentation = true;

            }
            #endregion Encrypted
            #region Audit
            var auditatr = Property.GetCustomAttribute<DWAuditAttribute>();
            if (auditatr != null && auditatr.Skipped)
                Field.AuditSkip = true;
            if (auditatr != null && auditatr.ParentID)
                Field.ParentID = true;
            if (auditatr != null && auditatr.Force)
                Field.AuditForce = true;
            // Copied whenever the attribute exists, even when ComparatorType is null.
            if (auditatr != null)
                Field.AuditComparatorType = auditatr.ComparatorType;
            if (auditatr != null && auditatr.System)
                Field.AuditSystem = true;

            var auditClearValueAtr = Property.GetCustomAttribute<DWAuditClearValueAttribute>();
            if (auditClearValueAtr != null)
                Field.AuditValue = auditClearValueAtr;
            #endregion Audit

            #region Other
            Field.FieldBaseType = Property.PropertyType;
            // Snapshot of Required after the attribute copy; later changes to Required leave it
            // unchanged.
            Field.RequiredInEntity = Field.Required;
            #endregion Other
        }
    }
}
