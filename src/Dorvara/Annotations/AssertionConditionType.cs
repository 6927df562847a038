namespace Dorvara.Annotations
{
    /// <summary>What an assertion condition requires.</summary>
    internal enum AssertionConditionType
    {
        IS_TRUE,
        IS_NOT_NULL
    }
}
