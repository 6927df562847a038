/*
 * Attribute that holds settings for one field as public fields. The constructor sets read access
 * to Public, write access to Private and maximum length to 512, and leaves the rest at their
 * defaults.
 */
using System;
using Dorvara.Utilities.Database;

internal sealed class FieldAttribute : Attribute
{
    public AccessLevel ReadAccess;
    public AccessLevel WriteAccess;
    public bool IsKey;
    public string ColumnName;
    public string DisplayName;
    public int MaxLength;
    public FieldKind ValueType;
    public bool IsIndexed;
    public bool IsNullable;
    public string Pattern;
    public string Format;
    public bool Required;
    public bool Ignored;
    public bool ReadOnly;
    public FieldAttribute()
    {
        this.ReadAccess = AccessLevel.Public;
        this.WriteAccess = AccessLevel.Private;
        this.MaxLength = 512;
    }
}
