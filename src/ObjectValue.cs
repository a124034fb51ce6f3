/// <summary>
/// Wraps an arbitrary object; Kind 4 identifies this value type.
/// </summary>
internal sealed class ObjectValue : ValueBase
{
    private object _value;

    public object GetValue()
    {
        return _value;
    }

    public void SetValue(object value)
    {
        _value = value;
    }

    public override object Value
    {
        get { return GetValue(); }
        set { SetValue(value); }
    }

    public override int Kind
    {
        get { return 4; }
    }

    /// <summary>
    /// Copies by reference: both values share the same object afterwards, as Clone does too.
    /// </summary>
    public override ValueBase CopyFrom(ValueBase other)
    {
        Name = other.Name;
        SetValue(other.Value);
        return this;
    }

    public override ValueBase Clone()
    {
        ObjectValue copy = new ObjectValue();
        copy.SetValue(_value);
        copy.Name = Name;
        return copy;
    }
}
