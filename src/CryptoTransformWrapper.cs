/// <summary>
/// Adapts an ICipherTransform to BlockTransform for decryption only: TransformBlock and
/// TransformFinalBlock forward buffers and offsets unchanged to Decrypt and DecryptFinal. BlockSize
/// is read from the wrapped transform on each access, and disposing the wrapper disposes the
/// wrapped transform, so the wrapper owns it.
/// </summary>
internal sealed class CryptoTransformWrapper : BlockTransform
{
    public CryptoTransformWrapper(ICipherTransform transform)
    {
        this._transform = transform;
    }

    public override void Dispose()
    {
        this._transform.Dispose();
    }

    public bool CanRead
    {
        get
        {
            return true;
        }
    }

    public int BlockSize
    {
        get
        {
            return this._transform.GetBlockSize();
        }
    }

    public override int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
    {
        return this._transform.Decrypt(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
    }

    public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
    {
        return this._transform.DecryptFinal(inputBuffer, inputOffset, inputCount);
    }

    private readonly ICipherTransform _transform;
}
