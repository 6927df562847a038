/*
 * Converts between strings and byte arrays using either UTF-8 or a process-wide code page. The
 * code page starts as the OEM code page of the culture of the thread that first touches the type,
 * and SetOemCodePage changes it for every later call. The flag-taking methods choose UTF-8 when
 * the Utf8Flag bit is set in flags, and otherwise fall back to the code-page methods. Null input
 * yields an empty string or an empty array.
 */
using System.Text;
using System.Threading;

internal sealed class EncodingHelper
{
	private const int Utf8Flag = 0x800;

	private static int oemCodePage = Thread.CurrentThread.CurrentCulture.TextInfo.OEMCodePage;

	/// <summary>
	/// Gets the code page used as the default to encode strings.
	/// </summary>
	public static int GetOemCodePage()
	{
		return EncodingHelper.oemCodePage;
	}

	/// <summary>
	/// Sets the code page used as the default to encode strings.
	/// </summary>
	public static void SetOemCodePage(int codePage)
	{
		EncodingHelper.oemCodePage = codePage;
	}

	public static string DecodeOemBytes(byte[] data, int length)
	{
		// Encoding.GetEncoding throws for a code page the runtime does not support, so a bad
		// SetOemCodePage value surfaces here.
		return data == null ? string.Empty : Encoding.GetEncoding(EncodingHelper.GetOemCodePage()).GetString(data, 0, length);
	}

	public static string DecodeOemBytesFull(byte[] data)
	{
		return data == null ? string.Empty : EncodingHelper.DecodeOemBytes(data, data.Length);
	}

	public static string DecodeWithFlags(int flags, byte[] data, int length)
	{
		if (data == null) return string.Empty;
		if ((flags & Utf8Flag) != 0)
		{
			return Encoding.UTF8.GetString(data, 0, length);
		}
		return EncodingHelper.DecodeOemBytes(data, length);
	}

	public static string DecodeWithFlagsFull(int flags, byte[] data)
	{
		if (data == null) return string.Empty;
		if ((flags & Utf8Flag) != 0)
		{
			return Encoding.UTF8.GetString(data, 0, data.Length);
		}
		return EncodingHelper.DecodeOemBytes(data, data.Length);
	}

	public static byte[] EncodeOemString(string stringData)
	{
		return stringData == null ? new byte[0] : Encoding.GetEncoding(EncodingHelper.GetOemCodePage()).GetBytes(stringData);
	}

	public static byte[] EncodeWithFlags(int flags, string stringData)
	{
		if (stringData == null) return new byte[0];
		if ((flags & Utf8Flag) != 0)
		{
			return Encoding.UTF8.GetBytes(stringData);
		}
		return EncodingHelper.EncodeOemString(stringData);
	}
}
