/*
 * Wraps one native ACCEL record and keeps bit 0x80 of fVirt as a separate internal flag, which the
 * public flag accessors mask out and preserve. Entries are filled from unmanaged memory, from
 * explicit values or from key names. They are written either in the full layout (word flags, key,
 * 32-bit command, padded to even) or in a compact layout with byte flags and a 16-bit command.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

public sealed class AcceleratorEntry
{
    private NativeStructs.ACCEL _accel;

    public AcceleratorEntry()
    {
    }

    public AcceleratorEntry(NativeStructs.AcceleratorVirtualKey flags, ushort key, uint command)
    {
        SetVirtualKey(flags);
        SetKey(key);
        SetCommand(command);
    }

    public NativeStructs.AcceleratorVirtualKey GetVirtualKey()
    {
        // Example: a stored fVirt of 0x89 returns flags 0x09; the 0x80 bit is reported only
        // through GetIsVirtual.
        return (NativeStructs.AcceleratorVirtualKey)(_accel.fVirt & ~0x80);
    }

    public void SetVirtualKey(NativeStructs.AcceleratorVirtualKey flags)
    {
        // Keeps the stored 0x80 bit whatever the caller passes, so setting flags never changes the
        // internal flag.
        _accel.fVirt = (ushort)(((ushort)flags & ~0x80) | (_accel.fVirt & 0x80));
    }

    public ushort GetKey()
    {
        return _accel.key;
    }

    public void SetKey(ushort key)
    {
        _accel.key = key;
    }

    internal bool GetIsVirtual()
    {
        return (_accel.fVirt & 0x80) != 0;
    }

    internal void SetIsVirtual(bool isVirtual)
    {
        _accel.fVirt = (ushort)(isVirtual ? _accel.fVirt | 0x80 : _accel.fVirt & ~0x80);
    }

    internal IntPtr ReadFromPointer(IntPtr pointer)
    {
        // Checks the memory range before marshalling, then returns the address just past this
        // record so callers can read entries one after another.
        BinaryHelpers.CheckBounds(pointer, Marshal.SizeOf(typeof(NativeStructs.ACCEL)));
        _accel = (NativeStructs.ACCEL)Marshal.PtrToStructure(pointer, typeof(NativeStructs.ACCEL));
        return new IntPtr(pointer.ToInt64() + Marshal.SizeOf<NativeStructs.ACCEL>(_accel));
    }

    internal void Write(BinaryWriter writer)
    {
        WriteTo(writer, false);
    }

    internal void WriteTo(BinaryWriter writer, bool compact)
    {
        if (!compact)
        {
            writer.Write(_accel.fVirt);
            writer.Write(_accel.key);
            writer.Write(_accel.cmd);
            BinaryHelpers.PadStreamToEven(writer);
            return;
        }

        // The compact layout has only 16 bits for the command, so larger values throw instead of
        // being truncated.
        if (_accel.cmd > 0xFFFFu)
            throw new InvalidOperationException(StringTable.Get(2071041076));

        // Copies the low seven flag bits and restores bit 0x80 from the internal flag, so the
        // single byte carries both.
        byte flags = (byte)(_accel.fVirt & 0x7F);
        if (GetIsVirtual())
            flags |= 0x80;

        writer.Write(flags);
        writer.Write(_accel.key);
        writer.Write((ushort)_accel.cmd);
    }

    /// <summary>
    /// Loads values in the compact layout's widths; the flags byte is stored unchanged, including
    /// any 0x80 bit.
    /// </summary>
    internal void Assign(byte flags, ushort key, ushort command)
    {
        _accel.fVirt = flags;
        _accel.key = key;
        _accel.cmd = command;
    }

    public string GetKeyName()
    {
        // A key with a virtual-key name returns that name; any other code is shown as the
        // character with that value.
        string name = Enum.GetName(typeof(NativeStructs.VirtualKeys), _accel.key);
        if (!string.IsNullOrEmpty(name))
            return name;

        return ((char)_accel.key).ToString();
    }

    public void SetKeyName(string keyName)
    {
        if (string.IsNullOrEmpty(keyName))
            throw new ArgumentException(StringTable.Get(2071041103));

        // A one-character name is stored as that character's code.
        if (keyName.Length == 1)
        {
            _accel.key = keyName[0];
            return;
        }

        object parsed;
        try
        {
            parsed = Enum.Parse(typeof(NativeStructs.VirtualKeys), keyName, true);
        }
        catch (ArgumentException)
        {
            ushort code;
            // Names that are not enum members fall back to numbers: with the prefix, the first two
            // characters are skipped and the rest is read as hex, otherwise as decimal, and values
            // over 65535 fail and throw.
            bool isNumber = keyName.StartsWith(StringTable.Get(2071041120), StringComparison.OrdinalIgnoreCase)
                ? ushort.TryParse(keyName.Substring(2), NumberStyles.HexNumber, null, out code)
                : ushort.TryParse(keyName, out code);

            if (isNumber)
            {
                _accel.key = code;
                return;
            }

            throw new ArgumentException(string.Format(StringTable.Get(2071041129), keyName));
        }

        _accel.key = Convert.ToUInt16(parsed);
    }

    public uint GetCommand()
    {
        return _accel.cmd;
    }

    public void SetCommand(uint command)
    {
        _accel.cmd = command;
    }

    public override string ToString()
    {
        return string.Format(StringTable.Get(2071041409), GetKeyName(), GetCommand(),
            BinaryHelpers.FlagsToString<NativeStructs.AcceleratorVirtualKey>(_accel.fVirt).Replace(StringTable.Get(2071041469), StringTable.Get(2071041446)));
    }
}
