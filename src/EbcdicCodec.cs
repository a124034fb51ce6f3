/*
 * Maps single bytes to chars and back through code page 500, returning '.' for a byte that decodes
 * to nothing and 0 for a char that encodes to nothing.
 */
using System.Text;

public sealed class EbcdicCodec : ICharByteMap
{
    private Encoding _currentEncoding = Encoding.GetEncoding(500);

    #region Constructors

    public EbcdicCodec()
    {
    }

    #endregion

    #region Methods

    public char ToChar(byte value)
    {
        string s = this._currentEncoding.GetString(new[] { value });

        if (s.Length > 0)
        {
            return s[0];
        }

        return '.';
    }

    public byte ToByte(char c)
    {
        byte[] bytes = this._currentEncoding.GetBytes(new[] { c });

        if (bytes.Length == 0)
        {
            return 0;
        }

        return bytes[0];
    }

    public override string ToString()
    {
        return StringTable.epw(2071038254);
    }

    #endregion
}
