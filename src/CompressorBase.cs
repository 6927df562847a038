using ICSharpCode.SharpZipLib.Zip.Compression;

/// <summary>
/// Deflate constants (the package's DeflaterConstants): block size limit and the per-level tables.
/// </summary>
internal abstract class CompressorBase
{
	public static readonly int aoq = DeflaterConstants.MAX_BLOCK_SIZE;
	public static readonly int[] aor = DeflaterConstants.GOOD_LENGTH;
	public static readonly int[] aos = DeflaterConstants.MAX_LAZY;
	public static readonly int[] aot = DeflaterConstants.NICE_LENGTH;
	public static readonly int[] aou = DeflaterConstants.MAX_CHAIN;
	public static readonly int[] aov = DeflaterConstants.COMPR_FUNC;
}
