/// <summary>
/// The VS_FIXEDFILEINFO flag and type values of a version resource, under their Win32 names.
/// </summary>
public static class VersionEnums
{
    /// <summary>
    /// Bit values meant to be combined with OR; all six together give 0x3F. Only bits that are also
    /// set in dwFileFlagsMask count.
    /// </summary>
    public enum FileFlags : uint
    {
        VS_FF_DEBUG = 0x00000001,
        VS_FF_PRERELEASE = 0x00000002,
        VS_FF_PATCHED = 0x00000004,
        VS_FF_PRIVATEBUILD = 0x00000008,
        VS_FF_INFOINFERRED = 0x00000010,
        VS_FF_SPECIALBUILD = 0x00000020
    }

    /// <summary>
    /// The high word names the base system and the low word the windowing layer, so VOS_NT combined
    /// with VOS__WINDOWS32 gives 0x00040004.
    /// </summary>
    public enum FileOs : uint
    {
        VOS_UNKNOWN = 0x00000000,
        VOS__WINDOWS16 = 0x00000001,
        VOS__PM16 = 0x00000002,
        VOS__PM32 = 0x00000003,
        VOS__WINDOWS32 = 0x00000004,
        VOS_DOS = 0x00010000,
        VOS_OS216 = 0x00020000,
        VOS_OS232 = 0x00030000,
        VOS_NT = 0x00040000,
        VOS_WINCE = 0x00050000
    }

    /// <summary>
    /// Value 6 has no member here, so such a field casts to an unnamed FileType value.
    /// </summary>
    public enum FileType : uint
    {
        VFT_UNKNOWN = 0x00000000,
        VFT_APP = 0x00000001,
        VFT_DLL = 0x00000002,
        VFT_DRV = 0x00000003,
        VFT_FONT = 0x00000004,
        VFT_VXD = 0x00000005,
        VFT_STATIC_LIB = 0x00000007
    }

    /// <summary>
    /// Apart from VFT2_UNKNOWN, every member names a driver kind, the subtypes that go with
    /// VFT_DRV.
    /// </summary>
    public enum FileSubType : uint
    {
        VFT2_UNKNOWN = 0x00000000,
        VFT2_DRV_PRINTER = 0x00000001,
        VFT2_DRV_KEYBOARD = 0x00000002,
        VFT2_DRV_LANGUAGE = 0x00000003,
        VFT2_DRV_DISPLAY = 0x00000004,
        VFT2_DRV_MOUSE = 0x00000005,
        VFT2_DRV_NETWORK = 0x00000006,
        VFT2_DRV_SYSTEM = 0x00000007,
        VFT2_DRV_INSTALLABLE = 0x00000008,
        VFT2_DRV_SOUND = 0x00000009,
        VFT2_DRV_COMM = 0x0000000A,
        VFT2_DRV_INPUTMETHOD = 0x0000000B,
        VFT2_DRV_VERSIONED_PRINTER = 0x0000000C
    }
}
