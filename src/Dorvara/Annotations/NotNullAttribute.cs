using System;

namespace Dorvara.Annotations
{
    /// <summary>Marks a value that is never null.</summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue | AttributeTargets.Method)]
    internal sealed class NotNullAttribute : Attribute
    {
    }
}
