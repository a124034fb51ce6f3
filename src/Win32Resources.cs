/*
 * Declares the kernel32 calls for reading and writing resources in a Windows module, and the
 * layouts of the data found inside version and icon resources. Reading runs LoadLibraryEx, then
 * the Enum* calls, which report types, names and languages through the callbacks, then
 * FindResourceEx, LoadResource and LockResource for a pointer and SizeofResource for its length;
 * CopyMemory moves the bytes into managed memory before FreeLibrary. Writing runs
 * BeginUpdateResource, one UpdateResource per item, then EndUpdateResource to commit or discard
 * the batch. Because SetLastError is set, Marshal.GetLastWin32Error gives the failure reason right
 * after a failing call.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The kernel32 resource functions and the resource structures, laid out as in the Windows SDK.
/// </summary>
public static class Win32Resources
{
    /// <summary>
    /// The callback returns true to continue and false to stop the enumeration. Type and name
    /// arrive as IntPtr because each is either a small integer id or a pointer to a UTF-16 string.
    /// </summary>
    public delegate bool EnumResourceTypeCallback(IntPtr hModule, IntPtr lpszType, IntPtr lParam);

    public delegate bool EnumResourceNameCallback(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, IntPtr lParam);

    public delegate bool EnumResourceLanguageCallback(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, ushort wIDLanguage, IntPtr lParam);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

    /// <summary>
    /// Pointers from LockResource point into the loaded module, so the data has to be copied before
    /// this call.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool FreeLibrary(IntPtr hModule);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool EnumResourceTypes(IntPtr hModule, EnumResourceTypeCallback lpEnumFunc, IntPtr lParam);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool EnumResourceNames(IntPtr hModule, IntPtr lpszType, EnumResourceNameCallback lpEnumFunc, IntPtr lParam);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool EnumResourceLanguages(IntPtr hModule, IntPtr lpszType, IntPtr lpszName, EnumResourceLanguageCallback lpEnumFunc, IntPtr lParam);

    /// <summary>
    /// Returns IntPtr.Zero when no resource matches that type, name and language.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr FindResourceEx(IntPtr hModule, IntPtr lpType, IntPtr lpName, ushort wLanguage);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResInfo);

    /// <summary>
    /// The pointer stays valid only while the module is loaded; nothing needs to unlock it.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern IntPtr LockResource(IntPtr hResData);

    /// <summary>
    /// Gives the length in bytes, or 0 on failure.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern int SizeofResource(IntPtr hModule, IntPtr hResInfo);

    /// <summary>
    /// Passing true removes every existing resource from the file when the update is committed.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr BeginUpdateResource(string pFileName, [MarshalAs(UnmanagedType.Bool)] bool bDeleteExistingResources);

    /// <summary>
    /// cbData must equal the number of bytes to write; a null lpData with cbData 0 deletes that
    /// resource.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool UpdateResource(IntPtr hUpdate, IntPtr lpType, IntPtr lpName, ushort wLanguage, byte[] lpData, uint cbData);

    /// <summary>
    /// fDiscard false writes the queued changes and true drops them; the handle is finished either
    /// way.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool EndUpdateResource(IntPtr hUpdate, [MarshalAs(UnmanagedType.Bool)] bool fDiscard);

    /// <summary>
    /// Copies length bytes and allows overlapping ranges; it reports no error code.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
    public static extern void CopyMemory(IntPtr destination, IntPtr source, uint length);

    /// <summary>
    /// The predefined resource types (RT_*).
    /// </summary>
    public enum ResourceTypes : uint
    {
        /// <summary>
        /// Passed as IntPtr ids, for example (IntPtr)(uint)RT_ICON. The group types are the base
        /// type plus 11: RT_ICON 3 gives RT_GROUP_ICON 14.
        /// </summary>
        RT_CURSOR = 1,
        RT_BITMAP = 2,
        RT_ICON = 3,
        RT_MENU = 4,
        RT_DIALOG = 5,
        RT_STRING = 6,
        RT_FONTDIR = 7,
        RT_FONT = 8,
        RT_ACCELERATOR = 9,
        RT_RCDATA = 10,
        RT_MESSAGETABLE = 11,
        RT_GROUP_CURSOR = 12,
        RT_GROUP_ICON = 14,
        RT_VERSION = 16,
        RT_DLGINCLUDE = 17,
        RT_PLUGPLAY = 19,
        RT_VXD = 20,
        RT_ANICURSOR = 21,
        RT_ANIICON = 22,
        RT_HTML = 23,
        RT_MANIFEST = 24
    }

    /// <summary>
    /// The manifest resource ids.
    /// </summary>
    public enum ManifestId
    {
        CreateProcess = 1
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VS_FIXEDFILEINFO
    {
        public uint dwSignature;
        public uint dwStrucVersion;
        public uint dwFileVersionMS;
        public uint dwFileVersionLS;
        public uint dwProductVersionMS;
        public uint dwProductVersionLS;
        /// <summary>
        /// Marks which bits of dwFileFlags hold valid data.
        /// </summary>
        public uint dwFileFlagsMask;
        public uint dwFileFlags;
        public uint dwFileOS;
        public uint dwFileType;
        public uint dwFileSubtype;
        public uint dwFileDateMS;
        public uint dwFileDateLS;

        /// <summary>
        /// The values a new version resource gets: the signature, structure version 1.0, all flags
        /// in the mask, VOS_NT_WINDOWS32 and VFT_APP.
        /// </summary>
        public static VS_FIXEDFILEINFO GetWindowsDefault()
        {
            // A new struct starts all zero, so versions, subtype and dates stay 0 until set.
            VS_FIXEDFILEINFO info = new VS_FIXEDFILEINFO();
            info.dwSignature = 0xFEEF04BD;
            info.dwStrucVersion = 0x00010000;
            // 0x3F is all six FileFlags bits together.
            info.dwFileFlagsMask = 0x3F;
            info.dwFileOS = 0x00040004;
            info.dwFileType = 1;
            return info;
        }
    }

    /// <summary>
    /// The header of a version block: total length in bytes, value length, and 1 for text or 0
    /// for binary data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct RESOURCE_HEADER
    {
        /// <summary>
        /// wLength counts the header, key, value and all children, so the caller fills it in once
        /// the block is laid out; the constructor leaves it 0.
        /// </summary>
        public ushort wLength;
        public ushort wValueLength;
        public ushort wType;

        /// <summary>
        /// wType starts at 0, binary, so a text value has to set it to 1 afterwards.
        /// </summary>
        public RESOURCE_HEADER(ushort valueLength)
        {
            this.wLength = 0;
            this.wValueLength = valueLength;
            this.wType = 0;
        }
    }

    /// <summary>
    /// One language and code page pair of a Translation value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct VAR_HEADER
    {
        /// <summary>
        /// Four bytes per pair; a Translation value is a run of these.
        /// </summary>
        public ushort wLanguageIDMS;
        public ushort wCodePageIBM;
    }

    /// <summary>
    /// The header of an RT_GROUP_ICON or RT_GROUP_CURSOR resource.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct GRPICONDIR
    {
        /// <summary>
        /// Six bytes. wType is 1 for icons and 2 for cursors, and wImageCount entries follow.
        /// </summary>
        public ushort wReserved;
        public ushort wType;
        public ushort wImageCount;
    }

    /// <summary>
    /// The header of an .ico or .cur file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct FILEGRPICONDIR
    {
        /// <summary>
        /// Same six-byte shape as GRPICONDIR, followed by wCount 16-byte entries.
        /// </summary>
        public ushort wReserved;
        public ushort wType;
        public ushort wCount;
    }

    /// <summary>
    /// One image entry of an .ico or .cur file (16 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct FILEGRPICONDIRENTRY
    {
        /// <summary>
        /// A width or height of 0 stands for 256 pixels.
        /// </summary>
        public byte bWidth;
        public byte bHeight;
        public byte bColors;
        public byte bReserved;
        public ushort wPlanes;
        public ushort wBitsPerPixel;
        public uint dwImageSize;
        /// <summary>
        /// Measured from the start of the .ico or .cur file; dwImageSize bytes of image data begin
        /// there.
        /// </summary>
        public uint dwFileOffset;
    }
}
