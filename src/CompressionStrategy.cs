/// <summary>
/// Deflate strategy: how matches are searched.
/// </summary>
internal enum CompressionStrategy
{
	Default = 0,
	Filtered = 1,
	HuffmanOnly = 2
}
