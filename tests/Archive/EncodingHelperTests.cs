using System.Text;
using Xunit;

public class EncodingHelperTests
{
    [Fact]
    public void NameEncodingIsUtf8WithFlag0x800AndTheOemCodePageWithout()
    {
        EncodingHelper.SetOemCodePage(437);
        string name = "caf\u00e9.txt";

        byte[] utf8 = EncodingHelper.EncodeWithFlags(0x800, name);
        byte[] oem = EncodingHelper.EncodeWithFlags(0, name);

        Assert.Equal(Encoding.UTF8.GetBytes(name), utf8);
        Assert.Equal(new byte[] { 0x63, 0x61, 0x66, 0x82, 0x2e, 0x74, 0x78, 0x74 }, oem);
        Assert.Equal(name, EncodingHelper.DecodeWithFlagsFull(0x800, utf8));
        Assert.Equal(name, EncodingHelper.DecodeWithFlags(0, oem, oem.Length));
    }
}
