/// <summary>Resource tree node with a name, flags, children and indexes.</summary>
internal sealed class ResourceNode : ByteStatusBase
{
    #region Fields

    private string name;
    private bool isHidden;
    private bool isReadOnly;
    /// <summary>
    /// These are typed as the base class, so any ByteStatusBase subclass, including another
    /// ResourceNode, can be a child.
    /// </summary>
    private ByteStatusBase[] children;
    /// <summary>
    /// Both indexes start at -1 until their setters are called.
    /// </summary>
    private int parentIndex = -1;
    private int resourceIndex = -1;

    #endregion

    #region Public methods

    public string GetName() => name;

    public void SetName(string value) => name = value;

    public bool GetIsHidden() => isHidden;

    public void SetIsHidden(bool value) => isHidden = value;

    public bool GetIsReadOnly() => isReadOnly;

    public void SetIsReadOnly(bool value) => isReadOnly = value;

    public ByteStatusBase[] GetChildren() => children;

    public void SetChildren(ByteStatusBase[] value) => children = value;

    public int GetParentIndex() => parentIndex;

    public void SetParentIndex(int value) => parentIndex = value;

    public int GetResourceIndex() => resourceIndex;

    public void SetResourceIndex(int value) => resourceIndex = value;

    /// <summary>
    /// This always returns 1, whatever the name, flags or children.
    /// </summary>
    public override byte ReadFlagByte() => 1;

    #endregion
}
