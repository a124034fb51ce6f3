using System;

/// <summary>
/// Thrown when a 16-bit image cannot be read or rewritten; carries the reason as a code.
/// </summary>
public sealed class ImageFormatException : Exception
{
    private readonly ImageErrorCode errorCode;

    public ImageFormatException(ImageErrorCode errorCode) : base(errorCode.ToString())
    {
        this.errorCode = errorCode;
    }

    public ImageErrorCode GetErrorCode()
    {
        return this.errorCode;
    }
}
