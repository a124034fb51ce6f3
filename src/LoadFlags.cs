/// <summary>
/// How a document was opened and what its source is. Several names share one value.
/// </summary>
public enum LoadFlags
{
    None = 0,
    Default = None,
    Executable = None,
    Win32 = None,
    Cabinet = 1,
    CompressedFile = Cabinet,
    Binary = Cabinet,
    ResourceTable = 2,
    NeExecutable = ResourceTable,
    Legacy = ResourceTable,
    Packed = ResourceTable,
    ResFile = 3,
    Compiled = ResFile,
    ScriptFile = 4,
    Script = ScriptFile,
    Loader = 5,
    NativeLibrary = Loader,
    Library = Loader,
    Module = Loader
}
