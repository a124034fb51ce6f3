/*
 * Turns a resource type id into a typed resource object. CreateResource picks a class for a known
 * Win32 resource type and falls back to RawResource for anything else. CreateResourceFromData
 * first offers the bytes to a type-specific loader for dialogs, menus, string pages and
 * accelerator tables. If no loader takes them, it copies the bytes into an unmanaged buffer, sets
 * the thread's bounds and cipher context, and lets the resource parse itself. The thread's
 * previous state is restored afterwards.
 */
using System;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

public static class ResourceFactory
{
    /// <summary>
    /// Each thread keeps its own value, which starts as null. GetCurrentContext sees the context
    /// only while CreateResourceFromData is parsing on that same thread.
    /// </summary>
    [ThreadStatic]
    private static CipherHandler currentContext;

    internal static CipherHandler GetCurrentContext()
    {
        return currentContext;
    }

    internal static ResourceEntry2 CreateResource(ResourceId type, ResourceId name, ushort language, int size)
    {
        if (type.TryGetResourceType(out Win32Resources.ResourceTypes resourceType))
        {
            switch (resourceType)
            {
                case Win32Resources.ResourceTypes.RT_ICON:
                case Win32Resources.ResourceTypes.RT_RCDATA:
                case Win32Resources.ResourceTypes.RT_MESSAGETABLE:
                    // Icons, raw data and message tables get no special class and drop through to
                    // RawResource, like unrecognized types.
                    break;
                case Win32Resources.ResourceTypes.RT_VERSION:
                    return new VersionResource(IntPtr.Zero, IntPtr.Zero, type, name, language, size);
                case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
                    return new CursorGroupResource(IntPtr.Zero, IntPtr.Zero, type, name, language, size);
                case Win32Resources.ResourceTypes.RT_GROUP_ICON:
                    return new GroupIconResource(IntPtr.Zero, IntPtr.Zero, type, name, language, size);
                case Win32Resources.ResourceTypes.RT_MANIFEST:
                    return new ManifestResource(IntPtr.Zero, IntPtr.Zero, type, name, language, size);
                case Win32Resources.ResourceTypes.RT_BITMAP:
                    return new BitmapResource(IntPtr.Zero, IntPtr.Zero, type, name, language, size);
                case Win32Resources.ResourceTypes.RT_MENU:
                    return new MenuResource(IntPtr.Zero, IntPtr.Zero, type, name, language, size);
                case Win32Resources.ResourceTypes.RT_DIALOG:
                    return new DialogTemplate2(IntPtr.Zero, IntPtr.Zero, type, name, language, size);
                case Win32Resources.ResourceTypes.RT_STRING:
                    return new StringPage(IntPtr.Zero, IntPtr.Zero, type, name, language, size);
                case Win32Resources.ResourceTypes.RT_FONTDIR:
                    return new FontDirectory(IntPtr.Zero, IntPtr.Zero, type, name, language, size);
                case Win32Resources.ResourceTypes.RT_FONT:
                    return new FontResourceTemplate(IntPtr.Zero, IntPtr.Zero, type, name, language, size);
                case Win32Resources.ResourceTypes.RT_ACCELERATOR:
                    return new AcceleratorTable(IntPtr.Zero, IntPtr.Zero, type, name, language, size);
            }
        }

        return new RawResource(IntPtr.Zero, IntPtr.Zero, type, name, language, size);
    }

    public static bool IsUnknownResource(ResourceId type)
    {
        // Returns true when the type maps to a specialized class, using a dummy name of 1,
        // language 0 and size 0. It returns false for the raw fallback, including icon, raw-data
        // and message-table types.
        return !(CreateResource(type, new ResourceId(1u), 0, 0) is RawResource);
    }

    /// <summary>
    /// These attributes let the catch-all below also catch corrupted-state exceptions, such as
    /// access violations raised while parsing native memory, on runtimes that honor them.
    /// </summary>
    [SecurityCritical]
    [HandleProcessCorruptedStateExceptions]
    public static ResourceEntry2 CreateResourceFromData(ResourceId type, ResourceId name, ushort language, byte[] data, CipherHandler context)
    {
        if (data == null)
        {
            throw new ArgumentNullException(StringTable.Get(2071050198));
        }

        ResourceEntry2 resource = CreateResource(type, name, language, data.Length);

        // The checks short-circuit, so at most one loader runs, the one matching the resource's
        // class. If that loader succeeds, the resource is returned without the unmanaged parse.
        if (resource is DialogTemplate2 dialog && ModuleLoader.TryRegister(dialog, data) || resource is MenuResource menu && ConfigBlobReader.ReadBlob(menu, data) || resource is StringPage strings && StringPage.TryLoadStrings(strings, data) || resource is AcceleratorTable table && AcceleratorTable.TryParse(table, data))
        {
            return resource;
        }

        // AllocHGlobal does not zero memory, so the 64 extra bytes are cleared after the copy.
        // Reads just past the payload then see zeros.
        IntPtr buffer = Marshal.AllocHGlobal(data.Length + 64);
        // The outer context is saved so a nested call on the same thread gets it back in finally.
        CipherHandler previous = currentContext;
        try
        {
            Marshal.Copy(data, 0, buffer, data.Length);
            Marshal.Copy(new byte[64], 0, new IntPtr(buffer.ToInt64() + data.Length), 64);
            BinaryHelpers.SetThreadBounds(buffer, data.Length);
            currentContext = context;
            IntPtr end = resource.WriteToHandle(IntPtr.Zero, buffer);
            // A zero end pointer skips the check. With 100 bytes of data, an end at offset 104
            // throws, because 104 > 103, while an end at 103 passes.
            if (end != IntPtr.Zero && end.ToInt64() - buffer.ToInt64() > data.Length + 3)
            {
                throw new SearchException(string.Format(StringTable.Get(2071050201), type.GetDisplayName(), name, language, end.ToInt64() - buffer.ToInt64(), data.Length));
            }
        }
        catch (SearchException)
        {
            // A SearchException is rethrown unchanged, so an overrun error is not wrapped a second
            // time. Other exceptions are wrapped with the type, name and language.
            throw;
        }
        catch (Exception e)
        {
            throw new SearchException(string.Format(StringTable.Get(2071050034), type.GetDisplayName(), name, language, e.Message), e);
        }
        finally
        {
            // This cleanup runs on every path, so the context, the bounds and the native buffer
            // never leak past the call.
            currentContext = previous;
            BinaryHelpers.ResetThreadBounds();
            Marshal.FreeHGlobal(buffer);
        }

        return resource;
    }

    public static ResourceEntry2 CreateResourceFromEntry(RecordBlock entry, CipherHandler context)
    {
        return CreateResourceFromData(entry.GetTypeId(), entry.GetName(), entry.GetLanguage(), entry.GetPayload(), context);
    }
}
