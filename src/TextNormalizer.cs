using System.Text.RegularExpressions;

/// <summary>
/// Trims a text and folds each run of white space into one space.
/// </summary>
internal sealed class TextNormalizer
{
    private readonly string text;

    public TextNormalizer(string text)
    {
        this.text = text;
    }

    public string Normalize()
    {
        return Regex.Replace(this.text.Trim(), @"\s+", " ");
    }
}
