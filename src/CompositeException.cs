/*
 * Exception that carries a second failure beside the usual inner exception; when that failure is
 * set, Message merges the base message with the failure's message through a format string from the
 * string table.
 */
using System;

public sealed class CompositeException : Exception
{
    private Exception innerFailure;

    public CompositeException(string message, Exception innerException, Exception failure)
        : base(message, innerException)
    {
        innerFailure = failure;
    }

    public Exception GetInnerFailure()
    {
        return innerFailure;
    }

    public override string Message
    {
        get
        {
            if (innerFailure == null)
            {
                return base.Message;
            }

            return string.Format(StringTable.epw(2071043518), base.Message, innerFailure.Message);
        }
    }
}
