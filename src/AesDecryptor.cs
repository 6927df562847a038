using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Encryption;

/// <summary>
/// PKZIP classic (traditional) zip cipher, handed on to the package's PkzipClassicManaged.
/// </summary>
internal sealed class AesDecryptor : ChecksumAlgorithm
{
	private readonly PkzipClassicManaged cipher = new PkzipClassicManaged();

	public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) => this.cipher.CreateDecryptor(rgbKey, rgbIV);

	public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) => this.cipher.CreateEncryptor(rgbKey, rgbIV);

	public override void GenerateIV() => this.cipher.GenerateIV();

	public override void GenerateKey() => this.cipher.GenerateKey();
}
