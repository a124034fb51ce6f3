using System;

/// <summary>Base for values whose kind can be neither read nor set.</summary>
internal abstract class UnsupportedValueBase : ValueBase
{
    protected UnsupportedValueBase()
    {
    }

    /// <summary>
    /// Every access throws, so code must not read or set the kind of such values.
    /// </summary>
    public override object KindId
    {
        get
        {
            throw new InvalidOperationException();
        }
        set
        {
            throw new InvalidOperationException();
        }
    }
}
