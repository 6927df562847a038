/// <summary>
/// Base of the stream providers.
/// </summary>
internal abstract class StreamBase
{
}
