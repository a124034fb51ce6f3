/*
 * Converts a Keys value to text and back. FormatKeys writes the key name and, when any modifier is
 * held, a separator followed by one string per modifier. ParseKeys reads a key name and an
 * optional second space-separated token of modifier letters.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public sealed class KeyChordFormatter
{
    public static string FormatKeys(Keys x)
    {
        // Keys.F16 | Keys.F17 is 0x7F | 0x80 = 0xFF, the key-code byte, so Control | A gives just
        // "A" here and the modifier bits are tested separately below.
        Keys ax = x & (Keys.F16 | Keys.F17);
        string bx = ax.ToString();
        string cx = string.Empty;
        if ((x & Keys.Control) > 0)
        {
            cx += StringTable.epw(2070971064);
        }
        if ((x & Keys.Alt) > 0)
        {
            cx += StringTable.epw(2071041213);
        }
        if ((x & Keys.Shift) > 0)
        {
            cx += StringTable.epw(2070971040);
        }
        if (cx.Length > 0)
        {
            bx = bx + StringTable.epw(2071040393) + cx;
        }
        return bx;
    }

    public static Keys ParseKeys(string x)
    {
        Keys ax = Keys.None;
        string[] cx = x.Split(' ');
        if (cx.Length == 0)
        {
            return ax;
        }
        string bx = cx[0];
        ax = Keys.None;
        string dx = (cx.Length > 1 ? cx[1] : string.Empty);
        // The name is matched ignoring case; if parsing fails the result stays Keys.None and the
        // modifier token is not read.
        if (Enum.TryParse(bx, true, out ax))
        {
            int ix;
            string ex;
            // Each 'C', 'A' or 'S' in the second token ORs in Control, Alt or Shift, so "CS" adds
            // Control and Shift.
            for (ix = 0, ex = dx; ix < ex.Length; ix++)
            {
                switch (ex[ix])
                {
                    case 'C':
                        ax |= Keys.Control;
                        continue;
                    case 'A':
                        ax |= Keys.Alt;
                        continue;
                    case 'S':
                        ax |= Keys.Shift;
                        continue;
                    default:
                        ax = Keys.None;
                        break;
                }
            }
        }
        return ax;
    }
}
