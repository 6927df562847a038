namespace Dorvara.Annotations
{
    /// <summary>What an assertion condition requires.</summary>
    internal enum AssertionConditionType
    {
        IS_TRUE,
        IS_FALSE,
        IS_NULL,
        IS_NOT_NULL
    }
}
