using System;

/// <summary>Base for values whose value can be neither read nor set as an object.</summary>
internal abstract class UnsupportedValueBase : ValueBase
{
    protected UnsupportedValueBase()
    {
    }

    /// <summary>
    /// Every access throws, so code must not read or set the value of such values.
    /// </summary>
    public override object BoxedValue
    {
        get
        {
            throw new InvalidOperationException();
        }
    }

    public override void SetValue(object value)
    {
            throw new InvalidOperationException();
    }
}
