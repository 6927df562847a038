/// <summary>
/// Log or notification text plus one flag that GetFlag returns unchanged.
/// </summary>
internal sealed class FlaggedName : NotificationEventArgs
{
	private bool isLogMessage;

	public FlaggedName(string message, bool isLogMessage) : base(message)
	{
		this.isLogMessage = isLogMessage;
	}

	public bool GetFlag()
	{
		return this.isLogMessage;
	}
}
