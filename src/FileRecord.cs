using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Zip entry (the package's ZipEntry) under the names the archive code calls. Sizes and CRC read
/// back -1 while unknown.
/// </summary>
internal sealed class FileRecord : ZipEntry
{
	private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
	private byte cryptoCheckValue;

	public FileRecord(string name) : base(name)
	{
	}

	/// <summary>
	/// Keeps the version needed to extract as read from a header; the package sets it only through
	/// an internal constructor.
	/// </summary>
	public FileRecord(string name, int version) : base(name)
	{
		typeof(ZipEntry).GetField("versionToExtract", Hidden).SetValue(this, (ushort)version);
	}

	public new bool CanDecompress() => base.CanDecompress && this.IsCompressionMethodSupported();

	/// <summary>
	/// Stored and deflated only: the entry stream reads no other method.
	/// </summary>
	public new bool IsCompressionMethodSupported() => this.CompressionMethod == ICSharpCode.SharpZipLib.Zip.CompressionMethod.Stored || this.CompressionMethod == ICSharpCode.SharpZipLib.Zip.CompressionMethod.Deflated;

	public int GetFlags() => this.Flags;

	public void SetFlags(int value) => this.Flags = value;

	public void SetCompressionMethod(global::CompressionMethod value) => this.CompressionMethod = (ICSharpCode.SharpZipLib.Zip.CompressionMethod)value;

	public long GetCrc() => this.Crc;

	public void SetCrc(long value) => this.Crc = value;

	public long GetSize() => this.Size;

	public void SetSize(long value) => this.Size = value;

	public long GetCompressedSize() => this.CompressedSize;

	public void SetCompressedSize(long value) => this.CompressedSize = value;

	public byte GetCryptoCheckValue() => this.cryptoCheckValue;

	public void SetCryptoCheckValue(byte value) => this.cryptoCheckValue = value;

	public void SetDosTime(long value) => this.DosTime = value;

	public void SetExtraData(byte[] value) => this.ExtraData = value;

	/// <summary>
	/// Reads Zip64 sizes and extra time stamps from the extra data (the package's internal step).
	/// </summary>
	public void ProcessExtraData(bool localHeader)
	{
		typeof(ZipEntry).GetMethod("ProcessExtraData", Hidden).Invoke(this, new object[] { localHeader });
	}

	public bool RequiresZip64() => this.LocalHeaderRequiresZip64;

	public int GetVersion() => this.Version;

	public new bool IsCrypted() => base.IsCrypted;
}
