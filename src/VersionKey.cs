/*
 * Holds two independent types. VersionKey is an immutable key that compares by title, category,
 * major and minor. CbcBlockCipher wraps a single-block transform in cipher block chaining and
 * carries the previous ciphertext block between Transform calls. Blocks must therefore be passed
 * in stream order after Initialize or Reset, and the encrypt/decrypt direction is fixed by
 * Initialize.
 */
using System;

public sealed class VersionKey
{
    private readonly string title = string.Empty;
    private readonly string category = string.Empty;
    private readonly int major = -1;
    private readonly int minor = -1;

    public VersionKey(string title, string category, int major, int minor)
    {
        this.title = title;
        this.category = category;
        this.major = major;
        this.minor = minor;
    }

    public string GetTitle()
    {
        return title;
    }

    public string GetCategory()
    {
        return category;
    }

    public int GetMajor()
    {
        return major;
    }

    public int GetMinor()
    {
        return minor;
    }

    public override int GetHashCode()
    {
        // Starts from 527 (17 * 31) and folds in each field with a multiplier of 31; null strings
        // contribute 0. Equal keys therefore always produce equal hashes.
        return (((527 + (GetTitle() == null ? 0 : GetTitle().GetHashCode())) * 31 + (GetCategory() == null ? 0 : GetCategory().GetHashCode())) * 31 + GetMajor()) * 31 + GetMinor();
    }

    public override bool Equals(object obj)
    {
        VersionKey other = obj as VersionKey;

        if (other == null)
        {
            return false;
        }

        // String fields use ordinal equality, so keys that differ in case are different.
        return GetTitle() == other.GetTitle() && GetCategory() == other.GetCategory() && GetMajor() == other.GetMajor() && GetMinor() == other.GetMinor();
    }
}

internal sealed class CbcBlockCipher : IByteTransform
{
    private byte[] iv;
    private byte[] chainBlock;
    private byte[] nextChainBlock;
    private int blockSize;
    private IByteTransform cipher;
    private bool encrypting;

    public CbcBlockCipher(IByteTransform cipher)
    {
        this.cipher = cipher;
        blockSize = cipher.GetBlockSize();
        iv = new byte[blockSize];
        chainBlock = new byte[blockSize];
        nextChainBlock = new byte[blockSize];
    }

    public IByteTransform GetInnerCipher()
    {
        return cipher;
    }

    /// <summary>
    /// When the parameters are a KeyParameter, its data becomes the IV and must match the block
    /// size exactly, and its inner parameters go to the wrapped cipher. Otherwise the IV keeps its
    /// earlier contents, which are all zeros on a new instance.
    /// </summary>
    public void Initialize(bool forEncryption, CipherOptions parameters)
    {
        encrypting = forEncryption;

        if (parameters is KeyParameter keyParameter)
        {
            byte[] ivBytes = keyParameter.GetDataCopy();

            if (ivBytes.Length != blockSize)
            {
                throw new ArgumentException(StringTable.GetString(2071039052));
            }

            Array.Copy(ivBytes, 0, iv, 0, ivBytes.Length);
            parameters = keyParameter.GetInnerStream();
        }

        // The chain is reset to the IV before the inner cipher is initialized, so the first block
        // after Initialize always chains from the IV.
        Reset();
        cipher.Initialize(encrypting, parameters);
    }

    public string AlgorithmName
    {
        get { return cipher.AlgorithmName + StringTable.GetString(2071039374); }
    }

    public bool IsPartialBlockOkay
    {
        get { return false; }
    }

    public int GetBlockSize()
    {
        return cipher.GetBlockSize();
    }

    public int Transform(byte[] input, int inOffset, byte[] output, int outOffset)
    {
        if (!encrypting)
        {
            return DecryptBlock(input, inOffset, output, outOffset);
        }

        return EncryptBlock(input, inOffset, output, outOffset);
    }

    public void Reset()
    {
        Array.Copy(iv, 0, chainBlock, 0, iv.Length);
        Array.Clear(nextChainBlock, 0, nextChainBlock.Length);
        cipher.Reset();
    }

    private int EncryptBlock(byte[] input, int inOffset, byte[] output, int outOffset)
    {
        // Only the input length is checked; the output must have room for one block at outOffset.
        if (inOffset + blockSize > input.Length)
        {
            throw new DataLengthException(StringTable.GetString(2071038985));
        }

        // The plaintext is XORed into chainBlock, which holds the IV or the previous ciphertext.
        // The result is encrypted, and the ciphertext is then copied back as the next chain value.
        for (int i = 0; i < blockSize; i++)
        {
            chainBlock[i] ^= input[inOffset + i];
        }

        int length = cipher.Transform(chainBlock, 0, output, outOffset);
        Array.Copy(output, outOffset, chainBlock, 0, chainBlock.Length);

        return length;
    }

    private int DecryptBlock(byte[] input, int inOffset, byte[] output, int outOffset)
    {
        if (inOffset + blockSize > input.Length)
        {
            throw new DataLengthException(StringTable.GetString(2071038985));
        }

        // The ciphertext is saved before the transform because output may overwrite the same bytes
        // as input.
        Array.Copy(input, inOffset, nextChainBlock, 0, blockSize);

        int length = cipher.Transform(input, inOffset, output, outOffset);

        for (int i = 0; i < blockSize; i++)
        {
            output[outOffset + i] ^= chainBlock[i];
        }

        // Swapping the buffers makes the saved ciphertext the next chain value without allocating.
        byte[] temp = chainBlock;
        chainBlock = nextChainBlock;
        nextChainBlock = temp;

        return length;
    }
}
