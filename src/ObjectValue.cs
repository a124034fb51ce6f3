/// <summary>
/// Holds an arbitrary object as a value of kind 4. AssignFrom takes both the data type and the
/// boxed value from another value and returns itself. Clone puts the same object reference and data
/// type into a new instance.
/// </summary>
internal sealed class ObjectValue : ValueBase
{
    private object _value;

    public object GetValue()
    {
        return _value;
    }

    public override void SetValue(object value)
    {
        _value = value;
    }

    public override object BoxedValue
    {
        get { return GetValue(); }
    }

    public override int Kind
    {
        get { return 4; }
    }

    public override ValueBase AssignFrom(ValueBase other)
    {
        DataType = other.DataType;
        SetValue(other.BoxedValue);
        return this;
    }

    public override ValueBase Clone()
    {
        ObjectValue copy = new ObjectValue();
        copy.SetValue(_value);
        copy.DataType = DataType;
        return copy;
    }
}
