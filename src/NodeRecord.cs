/// <summary>
/// Holds a flag byte, an owner and the linked status arrays; ReadFlagByte always reports 4
/// whatever the stored flags are.
/// </summary>
internal sealed class NodeRecord : ByteStatusBase
{
    /// <summary>
    /// IsFlagOneSet reads the 1 bit and IsFlagTwoSet reads the 2 bit; for example, 3 sets both and
    /// 4 sets neither.
    /// </summary>
    private byte flags;

    private ByteStatusBase owner;

    private string label;

    /// <summary>
    /// The setters store the arrays as given, so later changes by the caller show through
    /// GetChildren and GetArguments.
    /// </summary>
    private ByteStatusBase[] children;

    private ByteStatusBase[] arguments;

    private ByteStatusBase returnType;

    public NodeRecord()
    {
    }

    public byte GetFlags()
    {
        return flags;
    }

    public void SetFlags(byte value)
    {
        flags = value;
    }

    /// <summary>
    /// Reads through GetFlags, so both tests see the stored value even though ReadFlagByte does
    /// not.
    /// </summary>
    public bool IsFlagTwoSet()
    {
        return (GetFlags() & 2) != 0;
    }

    public bool IsFlagOneSet()
    {
        return (GetFlags() & 1) != 0;
    }

    public ByteStatusBase GetOwner()
    {
        return owner;
    }

    public void SetOwner(ByteStatusBase value)
    {
        owner = value;
    }

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public ByteStatusBase[] GetChildren()
    {
        return children;
    }

    public void SetChildren(ByteStatusBase[] value)
    {
        children = value;
    }

    public ByteStatusBase[] GetArguments()
    {
        return arguments;
    }

    public void SetArguments(ByteStatusBase[] value)
    {
        arguments = value;
    }

    public ByteStatusBase GetReturnType()
    {
        return returnType;
    }

    public void SetReturnType(ByteStatusBase value)
    {
        returnType = value;
    }

    public override byte ReadFlagByte()
    {
        return 4;
    }
}
