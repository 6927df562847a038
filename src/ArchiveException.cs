using System;

internal sealed class ArchiveException : Exception
{
	public ArchiveException(string message) : base(message)
	{
	}
}
