/*
 * Base for values that expose an untyped get and set, an equality test against another TypedValue,
 * and a stored Type.
 */
using System;

internal abstract class TypedValue : UnsupportedValueBase
{
    private Type valueType;

    public abstract object GetValue2();

    public abstract void SetValue2(object value);

    public abstract bool IsEqualTo(TypedValue other);

    public Type GetValueType()
    {
        return valueType;
    }

    public void SetValueType(Type type)
    {
        valueType = type;
    }
}
