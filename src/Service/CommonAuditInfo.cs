/*
 * Builds one audit record of type T for an entity change. It uses the entity after the change
 * (current) and before it (previous), or, for a bulk change, a list of IDs with field names and
 * new values. The result carries the action, the entity identity and one AuditSubData per audited
 * field. Subclasses supply the entity type number, the field metadata and any extra fill-in
 * through three abstract hooks, which GetAuditData calls in a fixed order. Field metadata decides
 * which properties are audited, skipped or replaced by their encrypted form, and GetValue reads
 * each value by reflection.
 */
using DordaTec.Common.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DordaTec.Common.Service
{
    public abstract class CommonAuditInfo<T>
        where T : CommonAuditData, new()
    {
        #region properties

        public CommonAuditData.ActionType Action { get; set; }

        public BaseEntity current { get; set; }

        public BaseEntity previous { get; set; }

        /// <summary>
        /// When non-empty, only properties whose names match an entry, ignoring case, are audited.
        /// In the IDs path it is also indexed in parallel with NewValues.
        /// </summary>
        public List<string> SpecifiedFields { get; set; }

        /// <summary>
        /// When set, the record describes a bulk change to these IDs. EntityID, CreatedBy,
        /// ModifiedBy and ModifiedOn are not taken from current, and field data comes from
        /// NewValues instead of comparing two entities.
        /// </summary>
        public List<int> IDs { get; set; }

        /// <summary>
        /// Matches SpecifiedFields by position: NewValues[i] is the new value of
        /// SpecifiedFields[i]. It is read only when IDs is set.
        /// </summary>
        public List<object> NewValues { get; set; }

        /// <summary>
        /// Optional; when null, the runtime type of current (after the delete swap) is used.
        /// </summary>
        public Type ObjectType { get; set; }

        #endregion

        #region public 

        public CommonAuditInfo() { }
        public T GetAuditData(string uid)
        {
            try
            {
                var entityType = ObjectType;
                // For a delete only previous is set, so it is swapped into current to get the type
                // and ID, whether or not ObjectType is given. This changes the instance's properties.
                if (current == null)
                {
                    var swap = current;
                    current = previous;
                    previous = swap;
                }
                if (entityType == null)
                {
                    // With neither ObjectType nor any entity there is nothing to describe, so an
                    // empty T is returned instead of an exception.
                    if (current == null)
                    {
                        return new T();
                    }
                    entityType = current.GetType();
                }
                var auditData = new T();
                auditData.AuditUID = uid;
                auditData.IDs = IDs;
                var entityName = entityType.Name;


                auditData.EntityType = GetEntityType(entityName);
                // Metadata may be null; then no property finds an entityField, every one is
                // skipped below, and SubData stays empty.
                var typeMetadata = GetEntityMetadata(entityName);
                if (typeMetadata != null && !string.IsNullOrEmpty(typeMetadata.TableName))
                {
                    entityName = typeMetadata.TableName;
                    auditData.SourceTableName= typeMetadata.TableName;
                }

                // UpdateAuditData runs before the lines below. Any ActionTypeID or CreatedOn it
                // writes is overwritten, and so are EntityID, CreatedBy, ModifiedBy and ModifiedOn
                // when IDs is null.
                UpdateAuditData(auditData);

                auditData.ActionTypeID = Action;
                if (IDs == null)
                {
                    // Needs current to be non-null here: the entity, or for a delete the previous
                    // one swapped in above.
                    auditData.EntityID = current.ID;
                }
                auditData.CreatedOn = DateTime.UtcNow;
                if (IDs == null) {
                    auditData.CreatedBy = current.ModifiedBy;
                    auditData.ModifiedBy = auditData.CreatedBy;
                    auditData.ModifiedOn = current.ModifiedOn;
                }
                PropertyInfo[] properties = entityType.GetProperties();

                foreach (var p in properties)
                {
                    dynamic value = null;
                    dynamic prevValue = null;
                    // The name match ignores case: with SpecifiedFields {"price"}, property Price
                    // passes and property Name is skipped. A null or empty list lets every
                    // property that has metadata through.
                    if (SpecifiedFields?.Count > 0 && SpecifiedFields.FirstOrDefault(f => p.Name.ToLower() == f.ToLower()) == null)
                    {
                        continue;
                    }
                    EntityMetadataField entityField = null;
                    if (typeMetadata != null)
                    {
                        entityField = typeMetadata.Fields.FirstOrDefault(f => f.Name == p.Name);
                    }
                    if (entityField == null)
                    {
                        continue;
                    }
                    // The first ParentID-flagged property sets the record's ParentID, and later
                    // ones are ignored. This runs before the skip checks, so a parent field is
                    // captured even when it is left out of SubData. The cast needs an int or null
                    // value.
                    if(entityField.ParentID && current != null)
                    {
                        if (auditData.ParentID == null)
                        {
                            auditData.ParentID = (int?)p.GetValue(current);
                        }
                    }

                    // A field marked AuditSystem is kept even when AuditSkip is set.
                    if (!entityField.AuditSystem && entityField.AuditSkip)
                    {
                        continue;
                    }
                    // Computed fields are left out unless they are encrypted or AuditForce is set.
                    if (entityField.Computed && !entityField.Encrypted && !entityField.AuditForce)
                    {
                        continue;
                    }

                    var subData = new AuditSubData();


                    subData.FieldName = p.Name;

                    if (IDs == null)
                    {
                        //prepare data.

                        if (current != null)
                        {
                            value = GetValue(entityType, entityField, p, null, current);
                        }

                        if (previous != null)
                        {
                            prevValue = GetValue(entityType, entityField, p, null, previous);
                        }
                        // Enum values become their underlying integer, so an enum member with
                        // value 2 is compared as 2 and written as "2" rather than by name.
                        if (p.PropertyType.IsEnum && value != null)
                        {
                            value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
                        }
                        if (p.PropertyType.IsEnum && prevValue != null)
                        {
                            prevValue = Convert.ChangeType(prevValue, Enum.GetUnderlyingType(prevValue.GetType()));
                        }
                        // A system field is recorded even when unchanged, unless both values are null.
                        if (entityField.AuditSystem && prevValue == null && value == null)
                        {
                            continue;
                        }
                        // For ordinary fields, unchanged values are dropped. A JSON-compared field
                        // that IsEqual reports equal is skipped. Otherwise a field is skipped when
                        // prevValue.Equals(value) holds or when both are null. For example, prev 5
                        // and new 5 is skipped, while prev null and new 5 is kept.
                        if (!entityField.AuditSystem)
                        {

                            if (entityField.AuditComparatorType == JsonComparator.Signature && (new JsonComparator()).IsEqual(prevValue, value))
                            {
                                continue;
                            }
                            else if (prevValue != null)
                            {
                                if (prevValue.Equals(value))
                                {
                                    continue;
                                }
                            }
                            else if (value == null)
                            {
                                continue;
                            }

                            // Null and empty strings count as the same, so a change from null to
                            // "" is not recorded.
                            if (p.PropertyType == typeof(string))
                            {
                                if(string.IsNullOrEmpty(value as string) && string.IsNullOrEmpty(prevValue as string))
                                {
                                    continue;
                                }
                            }
                        }


                        // Dates are turned into yyyyMMddHHmmss text only after the comparison
                        // above, so the format does not affect change detection.
                        if (p.PropertyType == typeof(DateTime) || p.PropertyType == typeof(DateTime?))
                        {
                            if (value != null) value = ((DateTime)value).ToString("yyyyMMddHHmmss");
                            if (prevValue != null) prevValue = ((DateTime)prevValue).ToString("yyyyMMddHHmmss");

                        }

                        if (entityField.AuditComparatorType == JsonComparator.Signature)
                        {
                            subData.Data = (new JsonComparator()).Serialize(value);
                            subData.PrevData = (new JsonComparator()).Serialize(prevValue);
                        }
                        else if (entityField.Encrypted)
                        {
                            // Encrypted fields store the Base64 of the companion <Name>_Encrypted
                            // byte array, not the plain value read above.
                            subData.Data = GetEncryptedValue(entityType, entityField, p, current);
                            subData.PrevData = GetEncryptedValue(entityType, entityField, p, previous);
                        }
                        else
                        {
                            subData.Data = value != null ? (value.ToString()) : null;
                            subData.PrevData = prevValue != null ? (prevValue.ToString()) : null;
                        }
                    }
                    else
                    {
                        // In the bulk path, the property's position in SpecifiedFields picks its
                        // value from NewValues, and PrevData is left unset. This needs
                        // SpecifiedFields to be set and NewValues to be at least as long.
                        var index = SpecifiedFields.FindIndex(f => f.ToLower() == p.Name.ToLower());
                        if (index > -1 && NewValues[index] != null)
                        {
                            subData.Data = NewValues[index].ToString();
                        }
                        else
                        {
                            subData.Data = null;
                        }
                    }

                    auditData.SubData.Add(subData);
                }
                return auditData;
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown unchanged, so callers still see the original
                // exception.
                Logger.ExceptionLog(ex);
                throw;
            }
        }
        #endregion
        /// <summary>
        /// With no entity (for example the previous side of an insert) this returns an empty
        /// string. It returns null when the type has no &lt;Name&gt;_Encrypted property or that
        /// property does not hold a byte array.
        /// </summary>
        private string GetEncryptedValue(Type t, EntityMetadataField field, PropertyInfo p, BaseEntity entity)
        {
            if (entity == null)
            {
                return "";
            }
            var encrPropInfo = t.GetProperty(p.Name + "_Encrypted");
            if (encrPropInfo == null)
            {
                return null;
            }
            var res = GetValue(t, field, p, encrPropInfo, entity) as byte[];
            if (res == null)
            {
                return null;
            }
            return Convert.ToBase64String(res);
        }
        #region protected
        protected abstract int GetEntityType(string entityName);
        protected abstract CommonEntityMetadata GetEntityMetadata(string typeName);
        protected abstract void UpdateAuditData(T auditData);
        #endregion

        #region private
        /// <summary>
        /// Reads the encrypted companion when encryptedP is given, else p. If the field has an
        /// AuditValue rule and the entity's OnField property equals OnValue as text, the value is
        /// treated as null. For example, with OnField Status and OnValue 3, an entity whose Status
        /// is 3 yields null. A missing OnField property leaves the value as read.
        /// </summary>
        private object GetValue(Type entityType, EntityMetadataField field, PropertyInfo p, PropertyInfo encryptedP, dynamic entity)
        {
            var value = (encryptedP == null) ? p.GetValue(entity) : encryptedP.GetValue(entity);
            var av = field.AuditValue;
            if (av != null)
            {
                var destinationProp = entityType.GetProperty(av.OnField);
                if (destinationProp != null)
                {
                    var dv = destinationProp.GetValue(entity);
                    // Both sides are compared as strings, so an int 3 and a string "3" match.
                    if (Convert.ToString(dv) == Convert.ToString(av.OnValue))
                    {
                        value = null;
                    }
                }
            }

            return value;
        }
        #endregion
    }
}
