/*
 * Inspects executable files and reads or rewrites the embedded resources of .NET modules.
 * IsManagedAssembly parses the PE headers by hand to decide whether the file has a CLR header.
 * ReadEmbeddedResources and ReplaceEmbeddedResources load the module with dnlib, either to list
 * its embedded resources or to swap their bytes by name. A rewritten module goes to a temporary
 * file beside the original, which is then moved over the original.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Contains helper methods for executable files and their embedded resources.
/// </summary>
public static class PeResourceHelper
{
    public static readonly ResourceId ExpectedKey = new ResourceId(StringTable.epw(2071003756));

    /// <summary>
    /// Gets value if given key equals the expected key.
    /// </summary>
    /// <param name="info"></param>
    /// <returns></returns>
    public static bool IsExpectedKey(ResourceId info)
    {
        // A null id never matches; otherwise the result is whatever ResourceId.Equals decides.
        return info != null && info.Equals(ExpectedKey);
    }

    public static bool IsManagedAssembly(string fileName)
    {
        try
        {
            using (FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // A file under 64 bytes cannot hold the DOS header, and its first two bytes must
                // be the DOS header's signature.
                if (stream.Length < 0x40 || reader.ReadUInt16() != 0x5A4D)
                {
                    return false;
                }

                stream.Position = 0x3C;
                int peOffset = reader.ReadInt32();
                // The offset stored at 0x3C points to the PE signature, and at least 24 bytes must
                // remain after it for the signature and the file header.
                if (peOffset <= 0 || peOffset > stream.Length - 0x18)
                {
                    return false;
                }

                stream.Position = peOffset;
                if (reader.ReadUInt32() != 0x00004550)
                {
                    return false;
                }

                // Skips the 4-byte signature and 16 bytes of the file header to reach the size of
                // the optional header; a size under 0x60 is treated as not managed.
                stream.Position = peOffset + 4 + 16;
                if (reader.ReadUInt16() < 0x60)
                {
                    return false;
                }

                // The optional header starts after the next 2-byte field, 24 bytes past the PE
                // signature.
                long optionalHeaderOffset = stream.Position + 2;
                stream.Position = optionalHeaderOffset;
                ushort optionalMagic = reader.ReadUInt16();
                // The data directories begin 0x60 bytes into a 32-bit optional header and 0x70
                // bytes into a 64-bit one; an unknown magic value ends the check with true.
                int debugDirectoryOffset = optionalMagic == 0x20B ? 0x70 : optionalMagic == 0x10B ? 0x60 : -1;
                if (debugDirectoryOffset < 0)
                {
                    return true;
                }

                // Adding 0x70 skips 14 eight-byte directory entries and lands on entry 14, which
                // the PE format assigns to the CLR runtime header.
                long debugDirectory = optionalHeaderOffset + debugDirectoryOffset + 0x70;
                if (debugDirectory + 8 > stream.Length)
                {
                    return false;
                }

                stream.Position = debugDirectory;
                uint rva = reader.ReadUInt32();
                uint size = reader.ReadUInt32();
                // The file counts as managed only when that entry has both a non-zero address and
                // a non-zero size.
                return rva != 0 && size != 0;
            }
        }
        catch (Exception)
        {
            // Any failure to open or read the file also answers true.
            return true;
        }
    }

    /// <summary>
    /// Yürütülebilir dosyadaki gömülü kaynakları okur.
    /// </summary>
    /// <param name="fileName"></param>
    public static EmbeddedResourceSet ReadEmbeddedResources(string fileName)
    {
        EmbeddedResourceSet restoreData = new EmbeddedResourceSet();
        dnlib.DotNet.ModuleDefMD module;
        try
        {
            module = dnlib.DotNet.ModuleDefMD.Load(fileName);
        }
        catch (Exception)
        {
            // If dnlib cannot load the file, the set is returned as constructed, without
            // SetHasResources(true) being called.
            return restoreData;
        }

        using (module)
        {
            restoreData.SetHasResources(true);
            // The set is marked locked when the assembly carries a non-empty public key.
            restoreData.SetLocked(module.Assembly != null && module.Assembly.HasPublicKey && module.Assembly.PublicKey.IsNullOrEmpty == false);
            // A block reason is recorded for modules that are not IL-only or that have a native
            // header, but their resources are still read below.
            if (module.IsILOnly == false)
            {
                restoreData.SetBlockReason(StringTable.epw(2071027468));
            }
            else if (module.Metadata != null && module.Metadata.ImageCor20Header != null && module.Metadata.ImageCor20Header.HasNativeHeader)
            {
                restoreData.SetBlockReason(StringTable.epw(2071027502));
            }

            foreach (dnlib.DotNet.Resource resource in module.Resources)
            {
                if (resource is dnlib.DotNet.EmbeddedResource embedded)
                {
                    // Only embedded resources are collected, and each one's bytes are copied out
                    // while the module is still open.
                    restoreData.GetResources().Add(new ResourceEntry4(embedded.Name.String, embedded.CreateReader().ToArray()));
                }
            }
        }

        return restoreData;
    }

    public static void ReplaceEmbeddedResources(string fileName, IDictionary<string, byte[]> resources)
    {
        // With nothing to replace, the method returns without loading the file.
        if (resources == null || resources.Count == 0)
        {
            return;
        }

        string tempFileName = fileName + StringTable.epw(2071037540) + Guid.NewGuid().ToString(StringTable.epw(2071048722)) + StringTable.epw(2071048730);
        bool wrote = false;
        using (dnlib.DotNet.ModuleDefMD module = dnlib.DotNet.ModuleDefMD.Load(fileName))
        {
            // Because && binds tighter than ||, this refuses any module that is not IL-only or
            // that has a native header, the same cases ReadEmbeddedResources marks with a block
            // reason.
            if (module.IsILOnly == false || module.Metadata.ImageCor20Header != null && module.Metadata.ImageCor20Header.HasNativeHeader)
            {
                throw new InvalidOperationException(StringTable.epw(2071027535));
            }

            bool replaced = false;
            for (int i = 0; i < module.Resources.Count; i++)
            {
                // Only embedded resources whose name is a key in resources are replaced; keys with
                // no matching resource are ignored, and no resource is added.
                if (!(module.Resources[i] is dnlib.DotNet.EmbeddedResource old) || !resources.TryGetValue(old.Name.String, out byte[] data))
                {
                    continue;
                }

                // The new resource keeps the old name, the old attributes and the old position in
                // the list.
                module.Resources[i] = new dnlib.DotNet.EmbeddedResource(old.Name, data, old.Attributes);
                replaced = true;
            }

            // If no name matched, nothing is written and the original file is left untouched.
            if (!replaced)
            {
                return;
            }

            // PreserveAll keeps metadata as it was, and the options below keep Win32 resources and
            // extra PE data and skip writing a PDB, so the rewritten file stays as close to the
            // original as these options allow.
            dnlib.DotNet.Writer.NativeModuleWriterOptions options = new dnlib.DotNet.Writer.NativeModuleWriterOptions(module, false);
            options.MetadataOptions.Flags |= dnlib.DotNet.Writer.MetadataFlags.PreserveAll;
            options.KeepWin32Resources = true;
            options.KeepExtraPEData = true;
            options.WritePdb = false;
            module.NativeWrite(tempFileName, options);
            wrote = true;
        }

        if (!wrote)
        {
            return;
        }

        try
        {
            // The file is replaced only after the using block has disposed the module loaded from
            // fileName.
            FileHelper.ReplaceFile(tempFileName, fileName);
        }
        finally
        {
            // Removes the temporary file if the replace left it in place or threw.
            if (File.Exists(tempFileName)) File.Delete(tempFileName);
        }
    }
}
