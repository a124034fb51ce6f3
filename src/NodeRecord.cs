/// <summary>
/// Holds a flag byte, an owner and the linked ScanState arrays; ReadFlagByte always reports 4
/// whatever the stored flags are.
/// </summary>
internal sealed class NodeRecord : ByteStatusBase
{
    private byte flags;

    private ScanState owner;

    private string label;

    private ScanState[] children;

    private ScanState[] arguments;

    private ScanState returnType;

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
    /// Bit 0x02 of the flag byte; bit 0x01 is tested separately below.
    /// </summary>
    public bool IsFlagTwoSet()
    {
        return (GetFlags() & 2) != 0;
    }

    public bool IsFlagOneSet()
    {
        return (GetFlags() & 1) != 0;
    }

    public ScanState GetOwner()
    {
        return owner;
    }

    public void SetOwner(ScanState value)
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

    public ScanState[] GetChildren()
    {
        return children;
    }

    public void SetChildren(ScanState[] value)
    {
        children = value;
    }

    public ScanState[] GetArguments()
    {
        return arguments;
    }

    public void SetArguments(ScanState[] value)
    {
        arguments = value;
    }

    public ScanState GetReturnType()
    {
        return returnType;
    }

    public void SetReturnType(ScanState value)
    {
        returnType = value;
    }

    public override byte ReadFlagByte()
    {
        return 4;
    }
}
