/*
 * Stores six numeric values behind read-write properties, with no checks and no link between them.
 */
using System;

/// <summary>
/// Nothing here relates TotalLength to HeaderLength or tests any value, so keeping them consistent
/// falls to the code that sets them.
/// </summary>
internal sealed class LayoutMetrics
{
    private int signature;
    private int constant;
    private uint flags;
    private uint id;
    private uint totalLength;
    private uint headerLength;

    /// <summary>
    /// Every field stays zero until its setter runs.
    /// </summary>
    public LayoutMetrics()
    {
    }

    /// <summary>
    /// Signature and Constant are signed; the other four values are unsigned.
    /// </summary>
    public int Signature
    {
        get
        {
            return signature;
        }
        set
        {
            signature = value;
        }
    }

    public int Constant
    {
        get
        {
            return constant;
        }
        set
        {
            constant = value;
        }
    }

    public uint Flags
    {
        get
        {
            return flags;
        }
        set
        {
            flags = value;
        }
    }

    public uint ID
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public uint TotalLength
    {
        get
        {
            return totalLength;
        }
        set
        {
            totalLength = value;
        }
    }

    public uint HeaderLength
    {
        get
        {
            return headerLength;
        }
        set
        {
            headerLength = value;
        }
    }
}
