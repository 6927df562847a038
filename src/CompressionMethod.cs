/// <summary>
/// Zip compression methods that the entry reader handles.
/// </summary>
internal enum CompressionMethod
{
	Stored = 0,
	Deflated = 8
}
