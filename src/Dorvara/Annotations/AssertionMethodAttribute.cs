using System;

namespace Dorvara.Annotations
{
    /// <summary>Marks a method that stops the flow when one of its conditions fails.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class AssertionMethodAttribute : Attribute
    {
    }
}
