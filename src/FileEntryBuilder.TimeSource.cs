/// <summary>
/// Which time of a file or folder a built entry takes; Fixed takes the builder's default time.
/// </summary>
sealed partial class FileEntryBuilder
{
	public enum TimeSource
	{
		LastWriteTime,
		LastWriteTimeUtc,
		CreationTime,
		CreationTimeUtc,
		LastAccessTime,
		LastAccessTimeUtc,
		Fixed
	}
}
