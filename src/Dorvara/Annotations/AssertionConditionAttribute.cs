using System;

namespace Dorvara.Annotations
{
    /// <summary>Marks the parameter of an assertion method that holds its condition.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class AssertionConditionAttribute : Attribute
    {
        public AssertionConditionAttribute(AssertionConditionType conditionType)
        {
        }
    }
}
