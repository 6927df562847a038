using System;

internal sealed class DecompressionException : Exception
{
	public DecompressionException(string message) : base(message)
	{
	}
}
