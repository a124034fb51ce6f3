using System;
using System.Reflection;

/// <summary>
/// Holds only null or a boxed value type. The constructor and WriteValue throw ArgumentException
/// for anything else.
/// </summary>
internal sealed class ObjectValue2 : ValueBase
{
  private object value;

  public ObjectValue2(object initialValue)
  {
    if (initialValue != null && !(initialValue is ValueType))
    {
      throw new ArgumentException();
    }
    value = initialValue;
  }

  public object ReadValue()
  {
    return value;
  }

  public void WriteValue(object newValue)
  {
    if (newValue != null && !(newValue is ValueType))
    {
      throw new ArgumentException();
    }
    value = newValue;
  }

  public override object BoxedValue
  {
    get { return ReadValue(); }
  }

  public override void SetValue(object newValue)
  {
    WriteValue(newValue);
  }

  public override int Kind
  {
    get { return 20; }
  }

  /// <summary>
  /// DataType is always copied first. For kind 20, when both values are non-null and the current
  /// type is a non-primitive, non-enum type the source can be assigned to, fields are copied by
  /// reflection into the existing box. Otherwise the value is replaced.
  /// </summary>
  public override ValueBase AssignFrom(ValueBase source)
  {
    DataType = source.DataType;
    switch (source.Kind)
    {
      case 20:
        if (ReadValue() != null)
        {
          object sourceValue = ((ObjectValue2)source).ReadValue();
          Type type = ReadValue().GetType();
          if (sourceValue != null && !type.IsPrimitive && !type.IsEnum && type.IsAssignableFrom(sourceValue.GetType()))
          {
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.GetField | BindingFlags.SetField | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            foreach (FieldInfo fieldInfo in fields)
            {
              fieldInfo.SetValue(ReadValue(), fieldInfo.GetValue(sourceValue));
            }
          }
          else
          {
            WriteValue(sourceValue);
          }
        }
        else
        {
          WriteValue(((ObjectValue2)source).ReadValue());
        }
        break;
      default:
        WriteValue(source.BoxedValue);
        break;
      case 4:
        WriteValue(((ObjectValue)source).GetValue());
        break;
    }
    return this;
  }

  public override ValueBase Clone()
  {
    ObjectValue2 copy = new ObjectValue2(value);
    copy.DataType = DataType;
    return copy;
  }
}
