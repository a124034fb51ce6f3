using System;

/// <summary>
/// Signals that the padding at the end of a decrypted block is not valid.
/// </summary>
internal sealed class PaddingException : ProcessingException
{
    public PaddingException(string message) : base(message)
    {
    }
}
