/// <summary>
/// The archive a stream provider belongs to.
/// </summary>
internal class ArchiveFile
{
}
