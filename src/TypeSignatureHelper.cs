using System;

internal static class TypeSignatureHelper
{
    /// <summary>
    /// A pointer or by-ref type gives its element type; any other type is returned as it is.
    /// </summary>
    public static Type StripPointerOrByRef(Type type)
    {
        return type.IsPointer || type.IsByRef ? type.GetElementType() : type;
    }
}
