using System;

internal sealed class BlockException : Exception
{
	public BlockException(string message) : base(message)
	{
	}
}
