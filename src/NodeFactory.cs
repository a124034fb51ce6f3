/*
 * Wraps any object in the ValueBase subclass that matches its declared or runtime type. WrapObject
 * tests the type against cases in a fixed order and creates an empty wrapper for the first match.
 * Most cases then pass the value to SetValue, while the enum and general value-type cases build
 * the wrapper from the value and return early.
 */
using System;

internal static class NodeFactory
{
    /// <summary>
    /// 지정된 형식이 일치하는지 확인합니다.
    /// </summary>
    /// <typeparam name="T">
    /// 일치할 첫 번째 형식
    /// </typeparam>
    /// <param name="target">
    /// 검사할 대상입니다.
    /// </param>
    /// <returns>
    /// 지정된 형식의 인스턴스이면 true이고, 그렇지 않으면 false입니다.
    /// </returns>
    private static bool Validity<T>(this Type target) => target == typeof(T) || target.IsSubclassOf(typeof(T));

    /// <summary>
    /// 지정된 객체를 ValueBase로 형변환합니다.
    /// </summary>
    /// <param name="value">
    /// 정의된 개체
    /// </param>
    /// <param name="type">
    /// 개체의 형
    /// </param>
    /// <returns>형변환된 ValueBase입니다.</returns>
    public static ValueBase WrapObject(object value, Type type)
    {
        // An object that is already a ValueBase is returned as it is, and type is ignored.
        if (value is ValueBase result)
            return result;

        // With no type, the value's runtime type is used. A null value with no type gives an empty
        // ObjectValue.
        if (type == null)
        {
            if (value != null)
            {
                type = value.GetType();
            }
            else
            {
                return new ObjectValue();
            }
        }

        type = TypeSignatureHelper.StripPointerOrByRef(type);
        if (type == KnownTypes.ObjectType)
        {
            result = new ObjectValue();

            // DataType records the runtime type only when the value is something more specific
            // than a plain object.
            if (value != null &&
                value.GetType() != KnownTypes.ObjectType)
            {
                result.DataType = value.GetType();
            }
        }
        else if (type.Validity<Array>())
        {
            result = new ArrayValue();
        }
        else if (type.Validity<string>())
        {
            result = new StringPropertyValue();
        }
        else if (type.Validity<IntPtr>())
        {
            result = new PointerValue();
        }
        else if (type.Validity<UIntPtr>())
        {
            result = new UIntPtrValue();
        }
        else if (type.Validity<ulong>())
        {
            result = new UnsignedLongValue();
        }
        else if (type.Validity<uint>())
        {
            result = new UIntValue();
        }
        else if (type.Validity<ushort>())
        {
            result = new UInt16Variant();
        }
        else if (type.Validity<long>())
        {
            result = new Int64Variant();
        }
        else if (type.Validity<int>())
        {
            result = new IntegerValue();
        }
        else if (type.Validity<short>())
        {
            result = new Int16Value();
        }
        else if (type.Validity<byte>())
        {
            // Unsigned byte maps to CharValue and signed byte to ByteValue.
            result = new CharValue();
        }
        else if (type.Validity<sbyte>())
        {
            result = new ByteValue();
        }
        else if (type.Validity<double>())
        {
            result = new DoubleValue();
        }
        else if (type.Validity<float>())
        {
            result = new FloatValue();
        }
        else if (type.Validity<bool>())
        {
            result = new BoolValue();
        }
        else if (type.Validity<char>())
        {
            result = new CharItem();
        }
        else if (KnownTypes.IsNullableType(type))
        {
            var result2 = new ObjectValue();
            result2.DataType = type;

            result = result2;
        }
        else if (type.Validity<Enum>())
        {
            // Enums are also value types, so this case must come before the ValueType one. A null
            // value gives the enum's default value, or null when the type is KnownTypes.EnumType.
            Enum value2;

            if (value == null)
            {
                if (type == KnownTypes.EnumType)
                    value2 = null;
                else
                    value2 = (Enum)Activator.CreateInstance(type);
            }
            else
            {
                if (type == KnownTypes.EnumType && value is Enum)
                    value2 = (Enum)value;
                else
                    value2 = (Enum)Enum.ToObject(type, value);
            }

            // The enum goes to the DoubleValue2 constructor and is returned without SetValue.
            result = new DoubleValue2(value2);
            return result;
        }
        else if (type.Validity<ValueType>())
        {
            if (value == null)
            {
                object defValue;

                if (type == KnownTypes.ValueType)
                    defValue = null;
                else
                    defValue = Activator.CreateInstance(type);

                result = new ObjectValue2(defValue);
            }
            else
            {
                // A value of another type is converted with Convert.ChangeType. If that fails, the
                // original value is kept.
                if (value.GetType() != type)
                {
                    try
                    {
                        value = Convert.ChangeType(value, type);
                    }
                    catch
                    {
                    }
                }

                result = new ObjectValue2(value);
            }

            return result;
        }
        else
        {
            result = new ObjectValue();
        }

        // The remaining cases receive the value through SetValue; a null value leaves the wrapper
        // at its default.
        if (value != null)
        {
            result.SetValue(value);
        }

        return result;
    }
}
