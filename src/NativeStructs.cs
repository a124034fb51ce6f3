/*
 * Describes the fixed-size headers of user32 menu, accelerator and dialog resource templates, and
 * the flag and style numbers stored in their fields. Each struct uses sequential layout with
 * 2-byte packing, so its fields sit at the same offsets as in the resource bytes and
 * Marshal.PtrToStructure can read one from a pointer. Strings, ids and item lists of variable
 * length follow these headers in the data and are not part of the structs.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The user32 resource template structures and constants, as in the Windows SDK.
/// </summary>
public static class NativeStructs
{
    /// <summary>GetDC.</summary>
    [DllImport("user32.dll", EntryPoint = "GetDC")]
    public static extern IntPtr GetDC(IntPtr hWnd);

    /// <summary>
    /// The fixed part of a normal menu item: its MF_ options. A command item's id follows it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct MENUITEMTEMPLATE
    {
        /// <summary>
        /// MF_POPUP in this word marks an item whose child list follows its text instead of an id,
        /// and MF_END marks the last item of its level.
        /// </summary>
        public ushort mtOption;
    }

    /// <summary>
    /// The fixed part of an extended menu item (14 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct MENUEXITEMTEMPLATE
    {
        /// <summary>
        /// Pack = 2 keeps the size at 14; default packing would round this uint-aligned struct up
        /// to 16 and put every following item two bytes off.
        /// </summary>
        public uint dwType;
        public uint dwState;
        public uint dwMenuId;
        public ushort bResInfo;
    }

    /// <summary>
    /// The header of an extended menu: version 1, and the offset of the items from the end of
    /// wOffset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct MENUEXTEMPLATE
    {
        public ushort wVersion;
        /// <summary>
        /// Items start wOffset bytes past the end of this field, so any bytes in between are
        /// skipped by adding it rather than parsed.
        /// </summary>
        public ushort wOffset;
    }

    /// <summary>
    /// The header of a normal menu (MENUITEMTEMPLATEHEADER): version and header size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct MenuItemTemplateHeader
    {
        public ushort versionNumber;
        public ushort offset;
    }

    /// <summary>
    /// One accelerator table entry as stored in a resource (8 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct ACCEL
    {
        /// <summary>
        /// fVirt holds AcceleratorVirtualKey bits; key is a virtual-key code when VIRTKEY is set
        /// and a character code otherwise.
        /// </summary>
        public ushort fVirt;
        public ushort key;
        public uint cmd;
    }

    /// <summary>
    /// Fixed part of a normal dialog, 4 + 4 + 2 + 4 × 2 = 18 bytes, which 2-byte packing keeps from
    /// being padded to 20; the item templates counted by cdit come after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct DIALOGTEMPLATE
    {
        public uint style;
        public uint dwExtendedStyle;
        public ushort cdit;
        public short x;
        public short y;
        public short cx;
        public short cy;
    }

    /// <summary>
    /// Fixed part of an extended dialog, 2 + 2 + 4 + 4 + 4 + 2 + 4 × 2 = 26 bytes; exStyle comes
    /// before style here, the reverse of DIALOGTEMPLATE.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct DIALOGEXTEMPLATE
    {
        public ushort dlgVer;
        public ushort signature;
        public uint helpID;
        public uint exStyle;
        public uint style;
        public ushort cDlgItems;
        public short x;
        public short y;
        public short cx;
        public short cy;
    }

    /// <summary>
    /// Bits for ACCEL.fVirt, combined by OR: Ctrl+Shift with a virtual key is VIRTKEY | SHIFT |
    /// CONTROL = 0x1 | 0x4 | 0x8 = 0xD.
    /// </summary>
    public enum AcceleratorVirtualKey : uint
    {
        VIRTKEY = 0x1,
        NOINVERT = 0x2,
        SHIFT = 0x4,
        CONTROL = 0x8,
        ALT = 0x10
    }

    /// <summary>
    /// Letters and digits have no members because their codes equal the uppercase ASCII character,
    /// 'A' being 0x41 and '0' 0x30, which is why the values jump from 0x2F to 0x5B.
    /// </summary>
    public enum VirtualKeys : uint
    {
        VK_LBUTTON = 0x1,
        VK_RBUTTON = 0x2,
        VK_CANCEL = 0x3,
        VK_MBUTTON = 0x4,
        VK_XBUTTON1 = 0x5,
        VK_XBUTTON2 = 0x6,
        VK_BACK = 0x8,
        VK_TAB = 0x9,
        VK_CLEAR = 0xC,
        VK_RETURN = 0xD,
        VK_SHIFT = 0x10,
        VK_CONTROL = 0x11,
        VK_MENU = 0x12,
        VK_PAUSE = 0x13,
        VK_CAPITAL = 0x14,
        VK_KANA = 0x15,
        VK_JUNJA = 0x17,
        VK_FINAL = 0x18,
        VK_KANJI = 0x19,
        VK_ESCAPE = 0x1B,
        VK_CONVERT = 0x1C,
        VK_NONCONVERT = 0x1D,
        VK_ACCEPT = 0x1E,
        VK_MODECHANGE = 0x1F,
        VK_SPACE = 0x20,
        VK_PRIOR = 0x21,
        VK_NEXT = 0x22,
        VK_END = 0x23,
        VK_HOME = 0x24,
        VK_LEFT = 0x25,
        VK_UP = 0x26,
        VK_RIGHT = 0x27,
        VK_DOWN = 0x28,
        VK_SELECT = 0x29,
        VK_PRINT = 0x2A,
        VK_EXECUTE = 0x2B,
        VK_SNAPSHOT = 0x2C,
        VK_INSERT = 0x2D,
        VK_DELETE = 0x2E,
        VK_HELP = 0x2F,
        VK_LWIN = 0x5B,
        VK_RWIN = 0x5C,
        VK_APPS = 0x5D,
        VK_SLEEP = 0x5F,
        VK_NUMPAD0 = 0x60,
        VK_NUMPAD1 = 0x61,
        VK_NUMPAD2 = 0x62,
        VK_NUMPAD3 = 0x63,
        VK_NUMPAD4 = 0x64,
        VK_NUMPAD5 = 0x65,
        VK_NUMPAD6 = 0x66,
        VK_NUMPAD7 = 0x67,
        VK_NUMPAD8 = 0x68,
        VK_NUMPAD9 = 0x69,
        VK_MULTIPLY = 0x6A,
        VK_ADD = 0x6B,
        VK_SEPARATOR = 0x6C,
        VK_SUBTRACT = 0x6D,
        VK_DECIMAL = 0x6E,
        VK_DIVIDE = 0x6F,
        /// <summary>
        /// Function keys are consecutive: Fn is 0x6F + n, so F5 is 0x74 and F24 is 0x87.
        /// </summary>
        VK_F1 = 0x70,
        VK_F2 = 0x71,
        VK_F3 = 0x72,
        VK_F4 = 0x73,
        VK_F5 = 0x74,
        VK_F6 = 0x75,
        VK_F7 = 0x76,
        VK_F8 = 0x77,
        VK_F9 = 0x78,
        VK_F10 = 0x79,
        VK_F11 = 0x7A,
        VK_F12 = 0x7B,
        VK_F13 = 0x7C,
        VK_F14 = 0x7D,
        VK_F15 = 0x7E,
        VK_F16 = 0x7F,
        VK_F17 = 0x80,
        VK_F18 = 0x81,
        VK_F19 = 0x82,
        VK_F20 = 0x83,
        VK_F21 = 0x84,
        VK_F22 = 0x85,
        VK_F23 = 0x86,
        VK_F24 = 0x87,
        VK_NUMLOCK = 0x90,
        VK_SCROLL = 0x91,
        VK_LSHIFT = 0xA0,
        VK_RSHIFT = 0xA1,
        VK_LCONTROL = 0xA2,
        VK_RCONTROL = 0xA3,
        VK_LMENU = 0xA4,
        VK_RMENU = 0xA5,
        VK_BROWSER_BACK = 0xA6,
        VK_BROWSER_FORWARD = 0xA7,
        VK_BROWSER_REFRESH = 0xA8,
        VK_BROWSER_STOP = 0xA9,
        VK_BROWSER_SEARCH = 0xAA,
        VK_BROWSER_FAVORITES = 0xAB,
        VK_BROWSER_HOME = 0xAC,
        VK_VOLUME_MUTE = 0xAD,
        VK_VOLUME_DOWN = 0xAE,
        VK_VOLUME_UP = 0xAF,
        VK_MEDIA_NEXT_TRACK = 0xB0,
        VK_MEDIA_PREV_TRACK = 0xB1,
        VK_MEDIA_STOP = 0xB2,
        VK_MEDIA_PLAY_PAUSE = 0xB3,
        VK_LAUNCH_MAIL = 0xB4,
        VK_LAUNCH_MEDIA_SELECT = 0xB5,
        VK_LAUNCH_APP1 = 0xB6,
        VK_LAUNCH_APP2 = 0xB7,
        VK_OEM_1 = 0xBA,
        VK_OEM_PLUS = 0xBB,
        VK_OEM_COMMA = 0xBC,
        VK_OEM_MINUS = 0xBD,
        VK_OEM_PERIOD = 0xBE,
        VK_OEM_2 = 0xBF,
        VK_OEM_3 = 0xC0,
        VK_OEM_4 = 0xDB,
        VK_OEM_5 = 0xDC,
        VK_OEM_6 = 0xDD,
        VK_OEM_7 = 0xDE,
        VK_OEM_8 = 0xDF,
        VK_OEM_102 = 0xE2,
        VK_PROCESSKEY = 0xE5,
        VK_PACKET = 0xE7,
        VK_ATTN = 0xF6,
        VK_CRSEL = 0xF7,
        VK_EXSEL = 0xF8,
        VK_EREOF = 0xF9,
        VK_PLAY = 0xFA,
        VK_ZOOM = 0xFB,
        VK_NONAME = 0xFC,
        VK_PA1 = 0xFD,
        VK_OEM_CLEAR = 0xFE
    }

    /// <summary>
    /// MF_ values for MENUITEMTEMPLATE.mtOption, ORed together: a grayed popup that ends its level
    /// is 0x1 | 0x10 | 0x80 = 0x91; the uint values must be narrowed to the ushort field.
    /// </summary>
    public enum MenuFlags : uint
    {
        MF_GRAYED = 0x1,
        MF_DISABLED = 0x2,
        MF_BITMAP = 0x4,
        MF_CHECKED = 0x8,
        MF_POPUP = 0x10,
        MF_MENUBARBREAK = 0x20,
        MF_MENUBREAK = 0x40,
        MF_END = 0x80,
        MF_OWNERDRAW = 0x100,
        MF_SEPARATOR = 0x800,
        MF_DEFAULT = 0x1000,
        MF_SYSMENU = 0x2000,
        MF_HELP = 0x4000,
        MF_MOUSESELECT = 0x8000
    }

    /// <summary>
    /// A dialog item class stored as 0xFFFF followed by one of these words names the control by
    /// number instead of by string, so 0xFFFF, 0x0082 is a static control.
    /// </summary>
    public enum DialogItemClass : uint
    {
        Button = 0x80,
        Edit = 0x81,
        Static = 0x82,
        ListBox = 0x83,
        ScrollBar = 0x84,
        ComboBox = 0x85
    }

    /// <summary>
    /// Every non-zero window style is at least 0x10000 while the control and dialog style enums
    /// stay below it, so one style dword ORs both: WS_CHILD | WS_VISIBLE | WS_TABSTOP |
    /// BS_DEFPUSHBUTTON is 0x50010001.
    /// </summary>
    public enum WindowStyles : uint
    {
        WS_OVERLAPPED = 0x0,
        WS_TABSTOP = 0x10000,
        WS_GROUP = 0x20000,
        WS_THICKFRAME = 0x40000,
        WS_SYSMENU = 0x80000,
        WS_HSCROLL = 0x100000,
        WS_VSCROLL = 0x200000,
        WS_DLGFRAME = 0x400000,
        WS_BORDER = 0x800000,
        /// <summary>
        /// WS_CAPTION is WS_BORDER | WS_DLGFRAME (0x800000 | 0x400000), so a caption test needs
        /// (style &amp; WS_CAPTION) == WS_CAPTION; a non-zero result alone also holds for a
        /// border-only window.
        /// </summary>
        WS_CAPTION = 0xC00000,
        WS_MAXIMIZE = 0x1000000,
        WS_CLIPCHILDREN = 0x2000000,
        WS_CLIPSIBLINGS = 0x4000000,
        WS_DISABLED = 0x8000000,
        WS_VISIBLE = 0x10000000,
        WS_MINIMIZE = 0x20000000,
        WS_CHILD = 0x40000000,
        WS_POPUP = 0x80000000
    }

    public enum DialogStyles : uint
    {
        DS_ABSALIGN = 0x1,
        DS_SYSMODAL = 0x2,
        DS_3DLOOK = 0x4,
        DS_FIXEDSYS = 0x8,
        DS_NOFAILCREATE = 0x10,
        DS_LOCALEDIT = 0x20,
        DS_SETFONT = 0x40,
        DS_MODALFRAME = 0x80,
        DS_NOIDLEMSG = 0x100,
        DS_SETFOREGROUND = 0x200,
        DS_CONTROL = 0x400,
        DS_CENTER = 0x800,
        DS_CENTERMOUSE = 0x1000,
        DS_CONTEXTHELP = 0x2000
    }

    /// <summary>
    /// These go in dwExtendedStyle or exStyle, a separate field, so their values can repeat style
    /// bits: WS_EX_TOPMOST and DS_FIXEDSYS are both 0x8, and the field read decides which is meant.
    /// </summary>
    public enum ExtendedDialogStyles : uint
    {
        WS_EX_DLGMODALFRAME = 0x1,
        WS_EX_NOPARENTNOTIFY = 0x4,
        WS_EX_TOPMOST = 0x8,
        WS_EX_ACCEPTFILES = 0x10,
        WS_EX_TRANSPARENT = 0x20,
        WS_EX_MDICHILD = 0x40,
        WS_EX_TOOLWINDOW = 0x80,
        WS_EX_WINDOWEDGE = 0x100,
        WS_EX_CLIENTEDGE = 0x200,
        WS_EX_CONTEXTHELP = 0x400,
        WS_EX_RIGHT = 0x1000,
        WS_EX_RTLREADING = 0x2000,
        WS_EX_LEFTSCROLLBAR = 0x4000,
        WS_EX_CONTROLPARENT = 0x10000,
        WS_EX_STATICEDGE = 0x20000,
        WS_EX_APPWINDOW = 0x40000,
        WS_EX_LAYERED = 0x80000,
        WS_EX_NOINHERITLAYOUT = 0x100000,
        WS_EX_LAYOUTRTL = 0x400000,
        WS_EX_COMPOSITED = 0x2000000,
        WS_EX_NOACTIVATE = 0x8000000
    }

    /// <summary>
    /// Values 0x0 to 0xB are a button type number in the low four bits, not flags: compare (style
    /// &amp; 0xF) with the type, because BS_3STATE 0x5 &amp; BS_RADIOBUTTON 0x4 is non-zero.
    /// </summary>
    public enum ButtonControlStyles : uint
    {
        BS_PUSHBUTTON = 0x0,
        BS_DEFPUSHBUTTON = 0x1,
        BS_CHECKBOX = 0x2,
        BS_AUTOCHECKBOX = 0x3,
        BS_RADIOBUTTON = 0x4,
        BS_3STATE = 0x5,
        BS_AUTO3STATE = 0x6,
        BS_GROUPBOX = 0x7,
        BS_USERBUTTON = 0x8,
        BS_AUTORADIOBUTTON = 0x9,
        BS_PUSHBOX = 0xA,
        BS_OWNERDRAW = 0xB,
        BS_LEFTTEXT = 0x20,
        BS_ICON = 0x40,
        BS_BITMAP = 0x80,
        BS_LEFT = 0x100,
        BS_RIGHT = 0x200,
        BS_CENTER = 0x300,
        BS_TOP = 0x400,
        BS_BOTTOM = 0x800,
        BS_VCENTER = 0xC00,
        BS_PUSHLIKE = 0x1000,
        BS_MULTILINE = 0x2000,
        BS_NOTIFY = 0x4000,
        BS_FLAT = 0x8000
    }

    public enum EditControlStyles : uint
    {
        /// <summary>
        /// ES_LEFT, ES_CENTER and ES_RIGHT are one alignment value in the low two bits; the members
        /// from 0x4 up are independent bits.
        /// </summary>
        ES_LEFT = 0x0,
        ES_CENTER = 0x1,
        ES_RIGHT = 0x2,
        ES_MULTILINE = 0x4,
        ES_UPPERCASE = 0x8,
        ES_LOWERCASE = 0x10,
        ES_PASSWORD = 0x20,
        ES_AUTOVSCROLL = 0x40,
        ES_AUTOHSCROLL = 0x80,
        ES_NOHIDESEL = 0x100,
        ES_OEMCONVERT = 0x400,
        ES_READONLY = 0x800,
        ES_WANTRETURN = 0x1000,
        ES_NUMBER = 0x2000
    }

    public enum StaticControlStyles : uint
    {
        /// <summary>
        /// Values 0x0 to 0x12 are a static type number needing the low five bits: SS_ETCHEDFRAME
        /// 0x12 &amp; SS_RIGHT 0x2 is non-zero, so compare (style &amp; 0x1F) with the type.
        /// </summary>
        SS_LEFT = 0x0,
        SS_CENTER = 0x1,
        SS_RIGHT = 0x2,
        SS_ICON = 0x3,
        SS_BLACKRECT = 0x4,
        SS_GRAYRECT = 0x5,
        SS_WHITERECT = 0x6,
        SS_BLACKFRAME = 0x7,
        SS_GRAYFRAME = 0x8,
        SS_WHITEFRAME = 0x9,
        SS_USERITEM = 0xA,
        SS_SIMPLE = 0xB,
        SS_LEFTNOWORDWRAP = 0xC,
        SS_OWNERDRAW = 0xD,
        SS_BITMAP = 0xE,
        SS_ENHMETAFILE = 0xF,
        SS_ETCHEDHORZ = 0x10,
        SS_ETCHEDVERT = 0x11,
        SS_ETCHEDFRAME = 0x12,
        SS_REALSIZECONTROL = 0x40,
        SS_NOPREFIX = 0x80,
        SS_NOTIFY = 0x100,
        SS_CENTERIMAGE = 0x200,
        SS_RIGHTJUST = 0x400,
        SS_REALSIZEIMAGE = 0x800,
        SS_SUNKEN = 0x1000,
        SS_EDITCONTROL = 0x2000,
        SS_ENDELLIPSIS = 0x4000,
        SS_PATHELLIPSIS = 0x8000,
        SS_WORDELLIPSIS = 0xC000
    }
}
