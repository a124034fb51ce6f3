/// <summary>
/// Base for types that report a status as one byte through ReadFlagByte.
/// </summary>
internal abstract class ByteStatusBase
{
    public abstract byte ReadFlagByte();

    protected ByteStatusBase()
    {
    }
}
