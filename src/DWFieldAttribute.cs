using System;
namespace DordaTec.Common
{
  [AttributeUsage(AttributeTargets.Property)]
  public class DWEncryptedAttribute : Attribute { }

  /// <summary>
  /// Describes how an entity property is shown, validated and imported.
  /// </summary>
  public class DWFieldAttribute : Attribute
  {
    
    /// <summary>
    /// Every flag starts off and validation is Undefined, so fields are accepted as they are unless
    /// set otherwise.
    /// </summary>
    public DWFieldAttribute()
    {
      IsAdditional = false;
      FieldType = EnumFieldType.Undefined;
      ResourceKey = null;
      Required = false;
      Importable = false;
      // Undefined makes DataValidator accept any value.
      ValidationType = DataValidator.ValidationType.Undefined;
      ForeignKey = false;
      Calculated = false;
    }

    public enum EnumFieldType { Undefined, Text, Date, DropDown, Integer, CheckBox };

    /// <summary>
    /// resource key to read field name
    /// </summary>
    public string ResourceKey { get; set; }

    /// <summary>
    /// Cannot be NULL
    /// </summary>
    public bool Required { get; set; }

    /// <summary>
    /// Allowed to import from EXCEL files
    /// </summary>
    public bool Importable { get; set; }

    /// <summary>
    /// How should we validate this WDField ?
    /// </summary>
    public DataValidator.ValidationType ValidationType { get; set; }

    /// <summary>
    /// Get from ADDITIONAL table: Additional='Y'
    /// </summary>
    public bool IsAdditional { get; set; }

    public EnumFieldType FieldType { get; set; }

    public bool ForeignKey { get; set; }

    public bool Calculated { get; set; }

    public string DictionarySourceData { get; set; }
  }

  /// <summary>
  /// This atribute is to specify the Table used
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class DWTableAttribute : Attribute
  {
    /// <summary>
    /// resource key to read table name
    /// </summary>
    public string ResourceKey { get; set; }
  }
}
