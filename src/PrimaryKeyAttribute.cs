using System;

/// <summary>
/// Marks the field holding an object's database id.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
internal sealed class PrimaryKeyAttribute : Attribute
{
}
