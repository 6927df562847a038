using System;

/// <summary>
/// Describes a persistent type: Note names its table, Tag lists its key fields comma-separated.
/// The defaults are those a type without this attribute gets.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
internal sealed class ConfigAttribute : Attribute
{
    public string Name;
    public string Group;
    public string Note;
    public bool Visible = true;
    public bool Enabled = true;
    public string Tag = "Key";
}
