/// <summary>
/// Stream helpers (the package's StreamUtils).
/// </summary>
internal static class StreamUtil
{
}
