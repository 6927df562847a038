using System;

/// <summary>
/// A failure on a path. ShouldContinue starts true; a handler clears it to stop the work.
/// </summary>
internal sealed class ErrorEventArgs : EventArgs
{
	private string name;
	private Exception exception;
	private bool shouldContinue = true;

	public ErrorEventArgs(string name, Exception exception)
	{
		this.name = name;
		this.exception = exception;
	}

	public string GetName() => this.name;

	public Exception GetException() => this.exception;

	public bool ShouldContinue() => this.shouldContinue;

	public void SetShouldContinue(bool value) => this.shouldContinue = value;
}
