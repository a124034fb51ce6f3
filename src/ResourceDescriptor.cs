/*
 * Plain holder for a resource's name, kind, tag, text, note and byte arrays, with Describe
 * producing a short display string. Describe tries its cases in a fixed order: compressed first,
 * then any text, then kind 0, then kinds 32 and 33 read from the header, and otherwise a fixed
 * string.
 */
using System;

public sealed class ResourceDescriptor
{
    private string name;

    private int kind;

    private string tag;

    private string text;

    private string note;

    private byte[] data;

    private byte[] extra;

    private byte[] header;

    private bool isCompressed;

    public ResourceDescriptor()
    {
    }

    public string GetName()
    {
        return name;
    }

    public void SetName(string value)
    {
        name = value;
    }

    public int GetKind()
    {
        return kind;
    }

    public void SetKind(int value)
    {
        kind = value;
    }

    public string GetTag()
    {
        return tag;
    }

    public void SetTag(string value)
    {
        tag = value;
    }

    public string GetText()
    {
        return text;
    }

    public void SetText(string value)
    {
        text = value;
    }

    public string GetNote()
    {
        return note;
    }

    public void SetNote(string value)
    {
        note = value;
    }

    public byte[] GetData()
    {
        return data;
    }

    public void SetData(byte[] value)
    {
        data = value;
    }

    public byte[] GetExtra()
    {
        return extra;
    }

    public void SetExtra(byte[] value)
    {
        extra = value;
    }

    public byte[] GetHeader()
    {
        return header;
    }

    public void SetHeader(byte[] value)
    {
        header = value;
    }

    public bool GetIsCompressed()
    {
        return isCompressed;
    }

    public void SetIsCompressed(bool value)
    {
        isCompressed = value;
    }

    /// <summary>
    /// An empty string still counts as text; only null does not.
    /// </summary>
    public bool HasText()
    {
        return GetText() != null;
    }

    public string Describe()
    {
        if (GetIsCompressed())
        {
            // Null data reports a length of 0 rather than throwing.
            return StringTable.epw(2071028525) + ((GetData() == null) ? 0 : GetData().Length) + StringTable.epw(2071068466);
        }

        // Text wins over the kind checks, even when it is empty.
        if (GetText() != null)
        {
            return GetText();
        }

        if (GetKind() == 0)
        {
            return StringTable.epw(2071028563);
        }

        if (GetKind() == 32 || GetKind() == 33)
        {
            // The first four header bytes are read as an Int32 in the machine's byte order; a
            // missing or shorter header gives 0.
            return ((GetHeader() == null || GetHeader().Length < 4) ? 0 : BitConverter.ToInt32(GetHeader(), 0)) + StringTable.epw(2071068466);
        }

        return StringTable.epw(2071028544);
    }
}
