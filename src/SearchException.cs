/*
 * Sealed exception that only passes its message and optional inner exception to Exception.
 */
using System;

public sealed class SearchException : Exception
{
    public SearchException(string message)
        : base(message)
    {
    }

    public SearchException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
