using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>Helper methods.</summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ArrayUtilities
{
    #region Internal methods

    /// <summary>Appends the rest of a string, starting at the given index.</summary>
    internal static StringBuilder AppendFromIndex(StringBuilder builder, string text, int startIndex) => builder.Append(text, startIndex, text.Length - startIndex);

    /// <summary>Compares two byte arrays element by element.</summary>
    internal static bool BytesEqual(byte[] first, byte[] second)
    {
        // Null arrays throw, but the same array passed twice returns true at once.
        if (first == null || second == null)
            throw new ArgumentNullException();
        if (first == second)
            return true;

        var length = first.Length;
        if (length != second.Length)
            return false;

        for (var i = 0; i < length; i++)
            if (first[i] != second[i])
                return false;

        return true;
    }

    #endregion
}
