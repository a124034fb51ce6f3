/*
 * Loads a file's resources into an in-memory list of records, each keyed by type, name and
 * language and holding its bytes. Load first parses the file from a buffer with three readers in
 * turn, unpacking cabinet data beforehand when the file starts with a DCS signature. Otherwise it
 * falls back to loading the file as a native module and reading its resources through Win32
 * enumeration, with payloads read in parallel. The kind field records which route filled the list.
 * Afterwards FindEntry, CreateProvider and the reader delegate serve payloads from that list only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

public sealed partial class ModuleLoader2
{
    private readonly string path;
    /// <summary>
    /// Records the route that filled entries. Only Load sets it.
    /// </summary>
    private LoadFlags kind;
    /// <summary>
    /// Filled only inside Load. GetEntries hands out this same list as a read-only view.
    /// </summary>
    private readonly List<RecordBlock> entries = new List<RecordBlock>();

    private ModuleLoader2(string path)
    {
        this.path = path;
    }

    public string GetPath()
    {
        return path;
    }

    public IReadOnlyList<RecordBlock> GetEntries()
    {
        return entries;
    }

    /// <summary>
    /// Type ids of all entries, with duplicates removed through ResourceId equality, in first-seen
    /// order.
    /// </summary>
    public IEnumerable<ResourceId> GetDistinctKeys()
    {
        return entries.Select(item => item.GetTypeId()).Distinct();
    }

    public LoadFlags GetKind()
    {
        return kind;
    }

    private void SetKind(LoadFlags kind)
    {
        this.kind = kind;
    }

    /// <summary>
    /// With flags None, or for a DCS file, a buffer is parsed by the PE parser, then the
    /// resource-table reader, then the .res reader, and the first that returns true supplies the
    /// entries. A parallelism of 0 or less means one worker per processor.
    /// </summary>
    public static ModuleLoader2 Load(string path, LoadFlags flags, int parallelism)
    {
        ModuleLoader2 loader = new ModuleLoader2(path);
        MappedBuffer buffer = null;
        bool unpacked = false;
        try
        {
            // With other flags, a file without the DCS signature skips buffer parsing and goes
            // straight to the native route.
            if (flags == LoadFlags.None || IsProbablyDCS1(path))
            {
                buffer = OpenBuffer(path, flags, out unpacked);
            }
            if (buffer != null)
            {
                List<RecordBlock> records = null;
                bool parseFailed = false;
                try
                {
                    if (PeResourceParser.ParseResources(buffer, out records))
                    {
                        EnsurePayloads(records);
                        loader.entries.AddRange(records);
                        // Cabinet marks entries parsed from unpacked data.
                        loader.SetKind(unpacked ? LoadFlags.Cabinet : LoadFlags.None);
                        return loader;
                    }
                }
                catch (SearchException ex)
                {
                    // For unpacked data a parse error is final. For a plain file it skips the
                    // other readers and checks and leads to the native route.
                    if (unpacked)
                    {
                        throw new CompositeException(ex.Message, ex, null);
                    }
                    parseFailed = true;
                }
                if (!parseFailed)
                {
                    try
                    {
                        if (ResourceTableReader.TryRead(buffer, out records))
                        {
                            EnsurePayloads(records);
                            loader.entries.AddRange(records);
                            loader.SetKind(LoadFlags.ResourceTable);
                            return loader;
                        }
                    }
                    catch (SearchException ex)
                    {
                        throw new CompositeException(ex.Message, ex, null);
                    }
                    try
                    {
                        if (ResFileReader.ParseResources(buffer, out records))
                        {
                            EnsurePayloads(records);
                            loader.entries.AddRange(records);
                            loader.SetKind(LoadFlags.ResFile);
                            return loader;
                        }
                    }
                    catch (SearchException ex)
                    {
                        throw new CompositeException(ex.Message, ex, null);
                    }
                    // Turns a file that no reader recognized into a specific error instead of a
                    // native load: unpacked data, one looked-up extension, or a packed header.
                    if (unpacked)
                    {
                        throw new CompositeException(string.Format(StringTable.LookupString(2071048347), path), null, null);
                    }
                    if (string.Equals(Path.GetExtension(path), StringTable.LookupString(2071048408), StringComparison.OrdinalIgnoreCase))
                    {
                        throw new CompositeException(string.Format(StringTable.LookupString(2071048387), path), null, null);
                    }
                    if (HasPackedHeader(buffer))
                    {
                        throw new CompositeException(string.Format(StringTable.LookupString(2071048213), path), null, null);
                    }
                }
            }
        }
        finally
        {
            // Releases the buffer on every return and throw, and before the native route opens the
            // file itself.
            if (buffer != null)
            {
                buffer.Dispose();
            }
        }
        loader.SetKind(LoadFlags.NativeLibrary);
        nint module = Win32Resources.LoadLibraryEx(path, IntPtr.Zero, 3u);
        if (module == IntPtr.Zero)
        {
            throw new CompositeException(string.Format(StringTable.LookupString(2071048232), path), null, new Win32Exception(Marshal.GetLastWin32Error()));
        }
        try
        {
            // The module handle stays loaded until LoadEntries has returned.
            loader.LoadEntries(module, parallelism <= 0 ? Environment.ProcessorCount : parallelism);
        }
        finally
        {
            Win32Resources.FreeLibrary(module);
        }
        return loader;
    }

    /// <summary>
    /// Returns the buffer to parse, or null to send Load to the native route. A DCS file is read
    /// whole; if it is a cabinet it is decompressed and flagged through unpacked. A DCS file that
    /// is not a cabinet is parsed only when flags is None. Any other file goes through OpenFile.
    /// </summary>
    private static MappedBuffer OpenBuffer(string path, LoadFlags flags, out bool unpacked)
    {
        unpacked = false;
        if (IsProbablyDCS1(path))
        {
            byte[] data = File.ReadAllBytes(path);
            if (CabinetCodec.IsCabinet(data))
            {
                try
                {
                    data = CabinetCodec.DecompressCabinetBlocks(data);
                }
                catch (SearchException ex)
                {
                    throw new CompositeException(ex.Message, ex, null);
                }
                unpacked = true;
                return MappedBuffer.FromBytes(data);
            }
            if (flags != LoadFlags.None)
            {
                return null;
            }
        }
        return OpenFile(path);
    }

    /// <summary>
    /// Tries a file-backed buffer first. On any of the four listed exceptions it reads the whole
    /// file into memory, and errors from that read propagate.
    /// </summary>
    private static MappedBuffer OpenFile(string path)
    {
        try
        {
            return MappedBuffer.FromFile(path);
        }
        catch (IOException)
        {
            return MappedBuffer.FromBytes(File.ReadAllBytes(path));
        }
        catch (UnauthorizedAccessException)
        {
            return MappedBuffer.FromBytes(File.ReadAllBytes(path));
        }
        catch (ArgumentException)
        {
            return MappedBuffer.FromBytes(File.ReadAllBytes(path));
        }
        catch (NotSupportedException)
        {
            return MappedBuffer.FromBytes(File.ReadAllBytes(path));
        }
    }

    /// <summary>
    /// Every parsed record must already carry a payload. A null list passes, and a null payload
    /// throws before any record is added.
    /// </summary>
    private static void EnsurePayloads(List<RecordBlock> records)
    {
        if (records == null)
        {
            return;
        }
        for (int i = 0; i < records.Count; i++)
        {
            if (records[i].GetPayload() == null)
            {
                throw new InvalidOperationException();
            }
        }
    }

    /// <summary>
    /// True only if the file opens, has at least 4 bytes, and reads as 'D', 'C', 'S' followed by
    /// the byte 1. I/O and access errors count as false.
    /// </summary>
    private static bool IsProbablyDCS1(string path)
    {
        try
        {
            using (FileStream stream = File.OpenRead(path))
            {
                if (stream.Length < 4L)
                {
                    return false;
                }
                byte[] header = new byte[4];
                return stream.Read(header, 0, 4) == 4 &&
                       header[0] == (byte)'D' && header[1] == (byte)'C' && header[2] == (byte)'S' && header[3] == 1;
            }
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }

    private static bool HasPackedHeader(MappedBuffer buffer)
    {
        if (buffer == null || buffer.GetLength() < 8)
        {
            return false;
        }
        return HasPackedSignature(buffer.ReadBytes(0, 8));
    }

    /// <summary>
    /// Matches 'PA30' at offset 0 or 4, or one of three fixed values read from the first four bytes
    /// in the machine's byte order.
    /// </summary>
    private static bool HasPackedSignature(byte[] header)
    {
        if (header == null || header.Length < 8)
        {
            return false;
        }
        if (HasPa30Tag(header, 0) || HasPa30Tag(header, 4))
        {
            return true;
        }
        uint signature = BitConverter.ToUInt32(header, 0);
        return signature == 0x014E4344u || signature == 0x014D4344u || signature == 0x01444344u;
    }

    private static bool HasPa30Tag(byte[] header, int offset)
    {
        return header.Length >= offset + 4 &&
               header[offset] == (byte)'P' && header[offset + 1] == (byte)'A' && header[offset + 2] == (byte)'3' && header[offset + 3] == (byte)'0';
    }

    /// <summary>
    /// Nested enumeration of types, then each type's names, then each name's languages creates one
    /// record per combination with no payload yet. More than 100000 records throws. Payloads then
    /// go into results by record index, so entries keep the enumeration order whatever the thread
    /// scheduling.
    /// </summary>
    private void LoadEntries(nint module, int parallelism)
    {
        ScanState state = new ScanState();
        state.handle = module;
        state.methods = new List<ResourceId>();
        Win32Resources.EnumResourceTypes(state.handle, new Win32Resources.EnumResourceTypeCallback(state.OnResourceType), IntPtr.Zero);
        state.records = new List<RecordBlock>();
        foreach (ResourceId type in state.methods)
        {
            MethodScan nameScan = new MethodScan();
            nameScan.fieldList = new List<ResourceId>();
            Win32Resources.EnumResourceNames(state.handle, type.GetHandle(), new Win32Resources.EnumResourceNameCallback(nameScan.OnResourceName), IntPtr.Zero);
            foreach (ResourceId name in nameScan.fieldList)
            {
                ProcScan languageScan = new ProcScan();
                languageScan.ordinals = new List<ushort>();
                Win32Resources.EnumResourceLanguages(state.handle, type.GetHandle(), name.GetHandle(), new Win32Resources.EnumResourceLanguageCallback(languageScan.OnResourceLanguage), IntPtr.Zero);
                foreach (ushort language in languageScan.ordinals)
                {
                    state.records.Add(new RecordBlock(type, name, language, null));
                }
            }
        }
        if (state.records.Count > 100000)
        {
            throw new CompositeException(StringTable.LookupString(2071048259), null, null);
        }
        state.results = new byte[state.records.Count][];
        state.counter = 0L;
        try
        {
            Parallel.For(0, state.records.Count, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, parallelism) }, new Action<int>(state.LoadEntry));
        }
        catch (AggregateException ex)
        {
            // If every failure is a CompositeException, the first one is thrown unwrapped. Any
            // other exception type makes the whole AggregateException propagate.
            CompositeException first = null;
            foreach (Exception inner in ex.Flatten().InnerExceptions)
            {
                CompositeException composite = inner as CompositeException;
                if (composite == null)
                {
                    throw;
                }
                if (first == null)
                {
                    first = composite;
                }
            }
            if (first != null)
            {
                throw first;
            }
            throw;
        }
        // Records are rebuilt because the enumerated ones were created with null payloads.
        for (int i = 0; i < state.records.Count; i++)
        {
            RecordBlock record = state.records[i];
            entries.Add(new RecordBlock(record.GetTypeId(), record.GetName(), record.GetLanguage(), state.results[i]));
        }
    }

    /// <summary>
    /// Returns an empty array when the resource cannot be found, loaded or locked, or has size 0.
    /// Sizes above 256 MiB throw. The bytes are copied out because the locked memory belongs to the
    /// module, which Load frees afterwards.
    /// </summary>
    private static byte[] ReadResourceData(nint module, ResourceId type, ResourceId name, ushort language)
    {
        nint resource = Win32Resources.FindResourceEx(module, type.GetHandle(), name.GetHandle(), language);
        if (resource == IntPtr.Zero)
        {
            return new byte[0];
        }
        int size = Win32Resources.SizeofResource(module, resource);
        nint loaded = Win32Resources.LoadResource(module, resource);
        nint data = loaded == IntPtr.Zero ? IntPtr.Zero : Win32Resources.LockResource(loaded);
        if (data == IntPtr.Zero || size <= 0)
        {
            return new byte[0];
        }
        if (size > 256 * 1024 * 1024)
        {
            throw new CompositeException(StringTable.LookupString(2071048582), null, null);
        }
        byte[] bytes = new byte[size];
        Marshal.Copy(data, bytes, 0, size);
        return bytes;
    }

    /// <summary>
    /// Matches type and name by equality. With no language given, the first match is returned.
    /// Otherwise a match with that language wins, and failing that the first match of any language
    /// is returned, or null. Example: entries in 1033 then 1031, asked for 2052, give the 1033
    /// entry.
    /// </summary>
    public RecordBlock FindEntry(ResourceId type, ResourceId name, ushort? language)
    {
        RecordBlock fallback = null;
        foreach (RecordBlock candidate in entries)
        {
            if (candidate.GetTypeId().Equals(type) && candidate.GetName().Equals(name))
            {
                if (!language.HasValue || candidate.GetLanguage() == language.Value)
                {
                    return candidate;
                }
                if (fallback == null)
                {
                    fallback = candidate;
                }
            }
        }
        return fallback;
    }

    /// <summary>
    /// Each call makes a new delegate bound to this loader's ReadPayload.
    /// </summary>
    public CipherHandler GetReaderDelegate()
    {
        return new CipherHandler(ReadPayload);
    }

    public ResourceEntry2 CreateProvider(RecordBlock entry)
    {
        return ResourceFactory.CreateResourceFromEntry(entry, GetReaderDelegate());
    }

    /// <summary>
    /// Because FindEntry falls back across languages, the payload may belong to another language.
    /// Null means no entry exists for the type and name.
    /// </summary>
    private byte[] ReadPayload(ResourceId type, ResourceId name, ushort language)
    {
        RecordBlock entry = FindEntry(type, name, language);
        if (entry != null)
        {
            return entry.GetPayload();
        }
        return null;
    }

    private sealed partial class ScanState
    {
        /// <summary>
        /// Type ids in enumeration order, as filled by OnResourceType.
        /// </summary>
        public List<ResourceId> methods;
        public List<RecordBlock> records;
        public nint handle;
        /// <summary>
        /// Incremented with Interlocked because LoadEntry runs on several threads.
        /// </summary>
        public long counter;
        /// <summary>
        /// One slot per record. Each LoadEntry writes only its own index, so no lock is needed.
        /// </summary>
        public byte[][] results;

        // Ids are copied at once: a string id's pointer is valid only during the callback.
        public bool OnResourceType(nint module, nint type, nint param)
        {
            methods.Add(new ResourceId(type));
            // Returning true lets the enumeration continue.
            return true;
        }

        public void LoadEntry(int index)
        {
            RecordBlock record = records[index];
            results[index] = ReadResourceData(handle, record.GetTypeId(), record.GetName(), record.GetLanguage());
            System.Threading.Interlocked.Increment(ref counter);
        }
    }

    private sealed partial class MethodScan
    {
        public List<ResourceId> fieldList;

        /// <summary>
        /// Collects the name ids of one type, copying each into a ResourceId as it arrives.
        /// Returning true continues the enumeration.
        /// </summary>
        public bool OnResourceName(nint module, nint type, nint name, nint param)
        {
            fieldList.Add(new ResourceId(name));
            return true;
        }
    }

    private sealed partial class ProcScan
    {
        public List<ushort> ordinals;

        /// <summary>
        /// Collects every language of one type and name. Returning true continues the enumeration.
        /// </summary>
        public bool OnResourceLanguage(nint module, nint type, nint name, ushort language, nint param)
        {
            ordinals.Add(language);
            return true;
        }
    }
}
