/*
 * Defines an exception type whose constructors pass any message and inner exception to Exception.
 */
using System;

internal class ProcessingException : Exception
{
    public ProcessingException()
    {
    }

    public ProcessingException(string message) : base(message)
    {
    }

    public ProcessingException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
