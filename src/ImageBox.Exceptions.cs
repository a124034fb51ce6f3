/*
 * Defines the exception type for store failures, derived from ProcessingException.
 */
using System;

internal sealed class StoreException : ProcessingException
{
	public StoreException()
	{
	}

	public StoreException(string message)
		: base(message)
	{
	}

	public StoreException(string message, Exception exception)
		: base(message, exception)
	{
	}
}
