/// <summary>
/// A folder path plus whether any of its files matched; HasMatchingFiles returns the flag unchanged.
/// </summary>
internal sealed class FlaggedName : NotificationEventArgs
{
	private bool hasMatchingFiles;

	public FlaggedName(string message, bool hasMatchingFiles) : base(message)
	{
		this.hasMatchingFiles = hasMatchingFiles;
	}

	public bool HasMatchingFiles()
	{
		return this.hasMatchingFiles;
	}
}
