using System;
using System.Globalization;
using System.Xml;
using Xunit;

public class DataAccessHelpersTests
{
    static XmlNode Node(string xml)
    {
        var document = new XmlDocument();
        document.LoadXml(xml);
        return document.DocumentElement;
    }

    [Fact]
    public void XmlHelpersReadAttributesBeforeChildrenAndSkipComments()
    {
        XmlNode node = Node("<a Name='attr' flag='no' size='42'><name>child</name><!--x--><!--y--><other>o</other></a>");

        Assert.Equal("attr", node.GetAttributeOrChildText("NAME"));
        Assert.Equal("o", node.GetAttributeOrChildText("Other"));
        Assert.Equal(string.Empty, node.GetAttributeOrChildText("missing"));
        Assert.Equal("o", node.FindChildElement("other").InnerText);
        Assert.Null(node.FindChildElement("Other"));
        Assert.False(node.GetBoolAttribute("flag", true));
        Assert.True(node.GetBoolAttribute("missing", true));
        Assert.False(node.GetBoolAttribute("missing", false));
        Assert.Equal(42, node.GetIntAttribute("size"));
        Assert.Equal(16777215, node.GetIntAttribute("missing"));

        node.RemoveCommentNodes();
        Assert.Equal(new[] { "name", "other" }, new[] { node.ChildNodes[0].Name, node.ChildNodes[1].Name });
        Assert.Equal(2, node.ChildNodes.Count);
    }

    [Fact]
    public void RangeChecksIncludeTheirBoundsAndDatesStartIn1753()
    {
        Assert.True(DataAccessHelpers.IsIntInRange(1, 1, 3) && DataAccessHelpers.IsIntInRange(3, 1, 3));
        Assert.False(DataAccessHelpers.IsIntInRange(4, 1, 3) || DataAccessHelpers.IsIntInRange(0, 1, 3));
        Assert.True(DataAccessHelpers.IsDecimalInRange(2.5m, 2.5m, 3m));
        Assert.False(DataAccessHelpers.IsFloatInRange(3.1f, 1f, 3f));
        Assert.True(DataAccessHelpers.IsValidDate(new DateTime(1753, 1, 1)));
        Assert.False(DataAccessHelpers.IsValidDate(new DateTime(1752, 12, 31)));
        Assert.False(DataAccessHelpers.IsValidDate(new DateTime(3000, 1, 1)));
    }

    [Fact]
    public void EmailValidationAcceptsAddressesAndRejectsTextAndOuterWhiteSpace()
    {
        Assert.True(DataAccessHelpers.IsValidEmail("john.doe@example.com"));
        Assert.True(DataAccessHelpers.IsValidEmail("\"john doe\"@example.com"));
        Assert.False(DataAccessHelpers.IsValidEmail("plain text"));
        Assert.False(DataAccessHelpers.IsValidEmail("example.com"));
        Assert.False(DataAccessHelpers.IsValidEmail(" john@example.com"));
        Assert.False(DataAccessHelpers.IsValidEmail("john@example.com "));
        Assert.False(DataAccessHelpers.IsValidEmail(null));
    }

    [Fact]
    public void LocalizedKeysParseInTheirThreeFormsAndBuildColumnNames()
    {
        var fr = new CultureInfo("fr");
        LocalizedFieldKey full = DataAccessHelpers.ParseLocalized("##!Color##!red##!de", fr);
        LocalizedFieldKey cultured = DataAccessHelpers.ParseLocalized("#!#Title#!#", fr);
        LocalizedFieldKey plain = DataAccessHelpers.ParseLocalized("Name", null);

        Assert.Equal(new object[] { "Color", "red", new CultureInfo("de") }, new object[] { full.GetKey(), full.GetValue(), full.GetCulture() });
        Assert.Equal(new object[] { "Title", null, fr }, new object[] { cultured.GetKey(), cultured.GetValue(), cultured.GetCulture() });
        Assert.Equal(new object[] { "Name", null, new CultureInfo("en") }, new object[] { plain.GetKey(), plain.GetValue(), plain.GetCulture() });
        Assert.Throws<ArgumentNullException>(() => DataAccessHelpers.ParseLocalized(null, fr));
        // The value part ends up in SQL names, so only a plain name is taken.
        Assert.Throws<ArgumentException>(() => DataAccessHelpers.ParseLocalized("##!Color##!dark red##!de", fr));

        Assert.Equal("Color\\red\\de", DataAccessHelpers.GetLocalizedKey(full));
        Assert.Equal("##", DataAccessHelpers.GetLocalizedKey(new LocalizedFieldKey("##", "v", fr)));
        Assert.Equal("Name.[text.[en].[en,[text]2,[Name\\en", DataAccessHelpers.BuildLocalizedKeyWithSuffix(plain, 2));
        Assert.Equal(2, DataAccessHelpers.ParseLocalizedArray(new[] { "a", "#!#b#!#de" }, fr).Length);
    }

    [Fact]
    public void SemicolonFieldsSplitIntoTheFiveNamesOfAnAssembly()
    {
        string nspace = null, assm = null, culture = null, version = null, token = null;
        DataAccessHelpers.ParseSemicolonFields("Dorvara.Web;Installer;neutral;1.0.0.0;null", ref nspace, ref assm, ref culture, ref version, ref token);

        Assert.Equal(new[] { "Dorvara.Web", "Installer", "neutral", "1.0.0.0", "null" }, new[] { nspace, assm, culture, version, token });
    }

    [Fact]
    public void ValuesFormatByTheirType()
    {
        string separator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

        Assert.Equal("2024-02-03 04:05:06", DataAccessHelpers.FormatValue(new DateTime(2024, 2, 3, 4, 5, 6), typeof(DateTime)));
        Assert.Equal("3" + separator + "46", DataAccessHelpers.FormatValue(3.456m, typeof(decimal)));
        Assert.Null(DataAccessHelpers.FormatValue(DBNull.Value, typeof(DBNull)));
        Assert.Equal("7", DataAccessHelpers.FormatValue(7, typeof(int)));
        Assert.Equal("##NULL", DataAccessHelpers.FormatValue(null, typeof(DescribedRecord)));
    }
}
