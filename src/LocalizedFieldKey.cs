using System.Globalization;

/// <summary>
/// Names one value of a field: the field key, the reference value key (if any) and the culture.
/// </summary>
internal struct LocalizedFieldKey
{
    private string key;
    private string value;
    private CultureInfo culture;

    public LocalizedFieldKey(string key, string value, CultureInfo culture)
    {
        this.key = key;
        this.value = value;
        this.culture = culture;
    }

    public string GetKey()
    {
        return this.key;
    }

    public void SetKey(string value)
    {
        this.key = value;
    }

    public string GetValue()
    {
        return this.value;
    }

    public void SetValue(string value)
    {
        this.value = value;
    }

    public CultureInfo GetCulture()
    {
        return this.culture;
    }

    public void SetCulture(CultureInfo value)
    {
        this.culture = value;
    }
}
