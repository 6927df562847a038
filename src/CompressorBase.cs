/// <summary>
/// Base of the deflate engine; the block size limit and the per-level tables it uses are the
/// package's DeflaterConstants.
/// </summary>
internal abstract class CompressorBase
{
}
