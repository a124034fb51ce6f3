using System;

/// <summary>
/// An IV together with the parameters for the cipher inside the chaining mode.
/// </summary>
internal sealed class KeyParameter : CipherOptions
{
    private readonly CipherOptions inner;
    private readonly byte[] data;

    public KeyParameter(CipherOptions inner, byte[] data)
    {
        if (data == null)
        {
            throw new ArgumentNullException();
        }
        this.inner = inner;
        this.data = (byte[])data.Clone();
    }

    /// <summary>
    /// Returns a copy so callers cannot change the stored IV.
    /// </summary>
    public byte[] GetDataCopy()
    {
        return (byte[])data.Clone();
    }

    public CipherOptions GetInnerStream()
    {
        return inner;
    }
}
