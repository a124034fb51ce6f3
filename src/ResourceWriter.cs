using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Writes a 32-bit compiled resource (.res) file, the format ResFileReader reads.
/// </summary>
public static class ResourceWriter
{
    public static void WriteFile(string path, IEnumerable<RecordBlock> records)
    {
        using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            // The empty 32-byte first entry (no data, type and name ordinal 0) marks a 32-bit file.
            writer.Write(0u);
            writer.Write(32u);
            writer.Write(0xFFFFu);
            writer.Write(0xFFFFu);
            writer.Write(new byte[16]);
            foreach (RecordBlock record in records)
            {
                WriteEntry(writer, record);
            }
        }
    }

    private static void WriteEntry(BinaryWriter writer, RecordBlock record)
    {
        byte[] data = record.GetPayload();
        byte[] names = EncodeNames(record.GetTypeId(), record.GetName());
        writer.Write((uint)data.Length);
        writer.Write((uint)(8 + names.Length + 16));
        writer.Write(names);
        writer.Write(record.GetDataVersion());
        writer.Write(record.GetMemoryFlags());
        writer.Write(record.GetLanguage());
        writer.Write(record.GetVersion());
        writer.Write(record.GetCharacteristics());
        writer.Write(data);
        // Each entry starts on a DWORD boundary.
        while ((writer.BaseStream.Position & 3) != 0)
        {
            writer.Write((byte)0);
        }
    }

    /// <summary>
    /// Type then name, each 0xFFFF and an ordinal or a zero-terminated UTF-16 string, padded to a
    /// DWORD; the 8 bytes of sizes before them keep the padding relative to the entry start.
    /// </summary>
    private static byte[] EncodeNames(ResourceId type, ResourceId name)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        foreach (ResourceId id in new[] { type, name })
        {
            if (id.IsOrdinal())
            {
                writer.Write((ushort)0xFFFF);
                writer.Write((ushort)id.GetOrdinal());
            }
            else
            {
                writer.Write(Encoding.Unicode.GetBytes(id.GetStringName()));
                writer.Write((ushort)0);
            }
        }
        while ((stream.Length & 3) != 0)
        {
            writer.Write((byte)0);
        }
        writer.Flush();
        return stream.ToArray();
    }
}
