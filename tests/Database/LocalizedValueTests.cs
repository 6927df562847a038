using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

public class LocalizedValueTests
{
    static readonly CultureInfo En = new CultureInfo("en");
    static readonly CultureInfo De = new CultureInfo("de");

    [Fact]
    public void LocalizedTextKeepsOneTextPerCultureAndOverwrites()
    {
        var text = new LocalizedText();
        Assert.Null(text.GetText(En));
        Assert.Equal(" ", text.ToMarkup());

        text.SetText(En, "House");
        text.SetText(De, "Haus");
        text.SetText(En, "Home");

        Assert.Equal("Home", text.GetText(En));
        Assert.Equal("Haus", text.GetText(De));
        Assert.Null(text.GetText(new CultureInfo("fr")));
        Assert.Equal(2, text.GetTextMap().Count);
    }

    [Fact]
    public void ReferenceValueStoresTextsByValueKeyAndCulture()
    {
        var reference = new ReferenceValue();
        var redEn = new LocalizedFieldKey("Color", "red", En);
        Assert.Null(reference.GetValue(redEn));
        Assert.Equal(" ", reference.Serialize());

        reference.SetValue(redEn, "Red");
        reference.SetValue(new LocalizedFieldKey("Color", "red", De), "Rot");
        reference.SetValue(new LocalizedFieldKey("Color", "blue", En), "Blue");

        Assert.Equal("Red", reference.GetValue(redEn));
        Assert.Equal("Rot", reference.GetValue(new LocalizedFieldKey("Color", "red", De)));
        Assert.Equal("Blue", reference.GetValue(new LocalizedFieldKey("Color", "blue", En)));
        Assert.Null(reference.GetValue(new LocalizedFieldKey("Color", "green", En)));
        Assert.Equal(2, reference.GetEntries().Count);
    }

    [Fact]
    public void ImportSettingsParsesTheMappingListWithTheGivenCulture()
    {
        var settings = new ImportSettings("src", null, 2, 10, 5, "a:x,b:y:z", De);

        Assert.Equal(De, settings.GetCulture());
        Assert.Equal(string.Empty, settings.GetLabel());
        Assert.Equal(new Dictionary<string, string> { { "a", "x" }, { "b", "y" } }, settings.GetMappings());
        Assert.Empty(new ImportSettings("src", "l", 0, 0, 0, null, De).GetMappings());
        Assert.Throws<ArgumentException>(() => new ImportSettings("src", "l", 0, 0, 0, "a:x,a:y", De));
    }
}
