/*
 * Caches a few frequently used Type objects and this assembly once, in the static constructor, and
 * tests whether a type is Nullable<T>.
 */
using System;
using System.Reflection;

internal static class KnownTypes
{
    public static readonly Type ObjectType;

    public static readonly Type NullableType;

    public static readonly Type EnumType;

    public static readonly Type ValueType;

    public static readonly Assembly ThisAssembly;

    static KnownTypes()
    {
        ObjectType = typeof(object);
        NullableType = typeof(Nullable<>);
        EnumType = typeof(Enum);
        ValueType = typeof(System.ValueType);
        ThisAssembly = typeof(KnownTypes).Assembly;
    }

    /// <summary>
    /// Non-generic types return false at once. For example, int? has Nullable&lt;&gt; as its
    /// definition and gives true, while List&lt;int&gt; gives false.
    /// </summary>
    public static bool IsNullableType(Type type)
    {
        if (type.IsGenericType)
        {
            return type.GetGenericTypeDefinition() == NullableType;
        }
        return false;
    }
}
