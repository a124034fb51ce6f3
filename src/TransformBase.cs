/*
 * Gives decrypting transforms a shared base. Subclasses supply the core array-in, array-out
 * Decrypt and DecryptFinal, the parameterless Decrypt that returns buffered output, and Reset. The
 * base adds overloads that take a whole array or write into a caller's output array. Those
 * overloads check that the result fits before copying anything. The five-argument DecryptFinal is
 * built from the processing Decrypt followed by the parameterless one, not from the abstract
 * DecryptFinal. A null input array fails on input.Length.
 */
using System.Windows.Forms;

internal abstract partial class TransformBase : ICipherTransform
{
    protected static readonly byte[] EmptyBytes = new byte[0];

    public abstract string AlgorithmName { get; }
    public abstract void Initialize(bool forward, CipherOptions options);
    public abstract int GetBlockSize();
    public abstract int Decrypt(int length);
    public abstract int DecryptFinal(int length);
    public abstract byte[] Decrypt(byte[] input, int offset, int length);
    public abstract byte[] Decrypt();
    public abstract byte[] DecryptFinal(byte[] input, int offset, int length);
    public abstract void Reset();

    /// <summary>
    /// Disposing resets the transform, so no buffered bytes stay behind.
    /// </summary>
    public virtual void Dispose()
    {
        this.Reset();
    }

    public virtual byte[] Decrypt(byte[] input)
    {
        return this.Decrypt(input, 0, input.Length);
    }

    public virtual int Decrypt(byte[] input, byte[] output, int outputOffset)
    {
        return this.Decrypt(input, 0, input.Length, output, outputOffset);
    }

    public virtual int Decrypt(byte[] input, int offset, int length, byte[] output, int outputOffset)
    {
        byte[] result = this.Decrypt(input, offset, length);
        if (result == null)
        {
            // A null result means nothing was produced, so nothing is written.
            return 0;
        }

        // The size is checked before copying, so output is never partly written. With an output of
        // 16, offset 10 and a result of 8, 18 > 16 throws.
        if (outputOffset + result.Length > output.Length)
        {
            throw new DataLengthException(StringTable.Get(2071039022));
        }

        result.CopyTo(output, outputOffset);
        return result.Length;
    }

    public virtual byte[] DecryptFinal(byte[] input)
    {
        return this.DecryptFinal(input, 0, input.Length);
    }

    public virtual int Decrypt(byte[] output, int outputOffset)
    {
        byte[] result = this.Decrypt();
        if (outputOffset + result.Length > output.Length)
        {
            throw new DataLengthException(StringTable.Get(2071039022));
        }

        result.CopyTo(output, outputOffset);
        return result.Length;
    }

    public virtual int DecryptFinal(byte[] input, byte[] output, int outputOffset)
    {
        return this.DecryptFinal(input, 0, input.Length, output, outputOffset);
    }

    public virtual int DecryptFinal(byte[] input, int offset, int length, byte[] output, int outputOffset)
    {
        int written = this.Decrypt(input, offset, length, output, outputOffset);
        // The remaining bytes are written right after the processed ones. For example, 16
        // processed plus 4 remaining returns 20.
        written += this.Decrypt(output, outputOffset + written);
        return written;
    }
}
