/// <summary>
/// Maps bytes to characters one to one, showing bytes 0–31 and 127–159 as '.'; the reverse casts
/// keep the low eight bits.
/// </summary>
public sealed class AsciiConverter : ICharByteMap
{
    public char ToChar(byte value)
    {
        if (value <= 31 || value > 126 && value < 160)
        {
            return '.';
        }

        return (char)value;
    }

    public byte ToByte(char value)
    {
        return (byte)value;
    }

    public override string ToString()
    {
        return StringTable.Get(2071038382);
    }
}
