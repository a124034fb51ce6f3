/*
 * Holds an owner level, a name, a parent XML object and a label, all set once at construction
 * through private setters; only the index can change afterwards, through the public SetIndex.
 */
using System.Xml.Linq;

public sealed class ResourceEntry
{
    private DiagnosticLevel owner;
    private string name;
    private XObject parent;
    private string label;
    /// <summary>
    /// Stays 0 until SetIndex is called.
    /// </summary>
    private int index;

    public ResourceEntry(DiagnosticLevel owner, string name, XObject parent, string label)
    {
        SetOwner(owner);
        SetName(name);
        SetParent(parent);
        // A null label falls back to a string from the resource table instead of being stored as
        // null.
        SetLabel(label ?? StringTable.GetResourceString(2071064405));
    }

    public DiagnosticLevel GetOwner()
    {
        return owner;
    }

    private void SetOwner(DiagnosticLevel value)
    {
        owner = value;
    }

    public string GetName()
    {
        return name;
    }

    private void SetName(string value)
    {
        name = value;
    }

    public XObject GetParent()
    {
        return parent;
    }

    private void SetParent(XObject value)
    {
        parent = value;
    }

    public string GetLabel()
    {
        return label;
    }

    private void SetLabel(string value)
    {
        label = value;
    }

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int value)
    {
        index = value;
    }
}
