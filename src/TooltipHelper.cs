/*
 * A ToolTip that waits 400 ms, stays up for 20 s and shows even when its form is inactive, and
 * wraps text before setting it. Wrap splits on newlines, trims each line and breaks it into chunks
 * of at most 68 characters at a space, or into hard 32-character pieces when no space is near.
 */
using System;
using System.Windows.Forms;


internal sealed class TooltipHelper : ToolTip
{
    public TooltipHelper()
    {
        base.AutoPopDelay = 20000;
        base.InitialDelay = 400;
        base.ReshowDelay = 200;
        base.ShowAlways = true;
    }

    public void SetTip(Control control, string text)
    {
        if (control == null || string.IsNullOrEmpty(text))
        {
            return;
        }
        base.SetToolTip(control, TooltipHelper.Wrap(text));
    }

    public static string Wrap(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        int length;
        string line;
        string text = "";
        string[] array = value.Replace(StringTable.LookupString(2071051571), StringTable.LookupString(2071068345)).Split(new char[]
        {
            '\n'
        });
        foreach (string text2 in array)
        {
            // Leading blank lines are dropped because nothing has been written yet; later blank
            // lines are kept.
            if (text.Length > 0)
            {
                text += "\n";
            }
            line = text2.Trim();
            int num2 = 0;
            bool flag = true;
            while (num2 < line.Length)
            {
                if (!flag)
                {
                    text += "\n";
                }
                flag = false;
                int num3 = line.Length - num2;
                // A 100-character line with spaces at 50 and 80 is cut at 50, since 80 lies beyond
                // the 68-character window; the remaining 49 characters after the space fit on a
                // second line.
                bool flag2 = line.IndexOf(' ', num2, Math.Min(68, num3)) >= 0;
                int lineWidth = flag2 ? 68 : 32;
                if (num3 <= lineWidth)
                {
                    text += line.Substring(num2);
                    break;
                }
                length = (flag2 ? line.LastIndexOf(' ', num2 + lineWidth, lineWidth) : -1);
                // When no space lies after the chunk start, the line is cut hard at lineWidth.
                if (length <= num2)
                {
                    length = num2 + lineWidth;
                }
                text += line.Substring(num2, length - num2);
                num2 = length;
                // Spaces at a break are dropped rather than carried to the start of the next line.
                while (num2 < line.Length && line[num2] == ' ')
                {
                    num2++;
                }
            }
        }
        return text;
    }
}
