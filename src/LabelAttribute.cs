using System;

/// <summary>
/// Binds a member under a label; without one, under the member's name.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property)]
internal sealed class LabelAttribute : Attribute
{
    private readonly string label;

    public LabelAttribute(string label = null)
    {
        this.label = label;
    }

    public string GetLabel()
    {
        return this.label;
    }
}
