/*
 * Reads the metadata token of the field behind fieldHandle when TypeAvailability allows, then
 * fills array from that field's data.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static class ArrayInitializer
{
    public static void InitializeArray(Array array, RuntimeFieldHandle fieldHandle)
    {
        if (TypeAvailability.IsAvailable())
        {
            _ = FieldInfo.GetFieldFromHandle(fieldHandle).MetadataToken;
        }

        RuntimeHelpers.InitializeArray(array, fieldHandle);
    }
}
