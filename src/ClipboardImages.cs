using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Clipboard access for text, images and whole resources. Resources travel in a format of this
/// program's own, so they paste into another open document with type, name and language intact.
/// </summary>
public static class ClipboardImages
{
	private static readonly string ResourceFormat = typeof(ResourceRecord).FullName;

	public static void SetText(string text)
	{
		Clipboard.SetText(text);
	}

	/// <summary>The clipboard gets its own copy, so the caller may dispose the bitmap.</summary>
	public static void SetImage(Bitmap image)
	{
		Clipboard.SetImage(new Bitmap(image));
	}

	public static bool ContainsImage()
	{
		return Clipboard.ContainsImage();
	}

	/// <summary>A new bitmap the caller disposes, or null when the clipboard holds no image.</summary>
	public static Bitmap GetImage()
	{
		using (Image image = Clipboard.GetImage())
		{
			return image == null ? null : new Bitmap(image);
		}
	}

	public static void CopyResources(List<ResourceEntry5> resources)
	{
		using (MemoryStream stream = new MemoryStream())
		using (BinaryWriter writer = new BinaryWriter(stream))
		{
			writer.Write(resources.Count);
			foreach (ResourceEntry5 resource in resources)
			{
				WriteId(writer, resource.GetTypeId());
				WriteId(writer, resource.GetResourceName());
				writer.Write(resource.GetLanguage());
				byte[] data = resource.GetData() ?? new byte[0];
				writer.Write(data.Length);
				writer.Write(data);
			}
			writer.Flush();
			DataObject dataObject = new DataObject();
			dataObject.SetData(ResourceFormat, false, new MemoryStream(stream.ToArray()));
			Clipboard.SetDataObject(dataObject, true);
		}
	}

	public static bool ContainsResources()
	{
		return Clipboard.ContainsData(ResourceFormat);
	}

	public static List<ResourceRecord> GetResources()
	{
		List<ResourceRecord> records = new List<ResourceRecord>();
		Stream stream = Clipboard.GetData(ResourceFormat) as Stream;
		if (stream == null)
		{
			return records;
		}
		using (BinaryReader reader = new BinaryReader(stream))
		{
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				ResourceRecord record = new ResourceRecord();
				record.SourceRef = ReadId(reader);
				record.TargetRef = ReadId(reader);
				record.Flags = reader.ReadUInt16();
				record.Payload = reader.ReadBytes(reader.ReadInt32());
				records.Add(record);
			}
		}
		return records;
	}

	private static void WriteId(BinaryWriter writer, ResourceId id)
	{
		writer.Write(id.IsOrdinal());
		if (id.IsOrdinal())
		{
			writer.Write(id.GetOrdinal());
		}
		else
		{
			writer.Write(id.GetStringName());
		}
	}

	private static ResourceId ReadId(BinaryReader reader)
	{
		return reader.ReadBoolean() ? new ResourceId((uint)reader.ReadInt32()) : new ResourceId(reader.ReadString());
	}
}
