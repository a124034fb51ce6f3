/*
 * Holds one Windows resource entry, keyed by type, name and language, together with its byte size.
 * Reading goes from a loaded module through FindResourceEx, LoadResource and LockResource into a
 * native buffer, which is passed to the subclass's WriteToHandle. Writing serializes through the
 * subclass's WriteToStream and commits with BeginUpdateResource, UpdateResource and
 * EndUpdateResource. Both single edits and batches discard every pending change if any step
 * throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public abstract class ResourceEntry2
{
	#region Protected

	/// <summary>
	/// These are the handles given to the second constructor; the parameterless constructor leaves
	/// both zero.
	/// </summary>
	protected IntPtr ModuleHandle = IntPtr.Zero;
	protected IntPtr UpdateHandle = IntPtr.Zero;
	protected ResourceId ResourceType;
	protected ResourceId ResourceName;
	protected ushort Language;
	/// <summary>
	/// UpdateHandleResource overwrites this with the SizeofResource result, and UpdateModule uses
	/// it as the buffer length.
	/// </summary>
	protected int Size;

	#endregion

	#region Constructors

	internal ResourceEntry2()
	{
	}

	/// <summary>
	/// The key and size are stored before UpdateModule runs, because that call reads Size to size
	/// its buffer; a zero target handle makes the call a no-op.
	/// </summary>
	internal ResourceEntry2(IntPtr hModuleSource, IntPtr hModuleTarget, ResourceId type, ResourceId name, ushort language, int size)
	{
		this.ModuleHandle = hModuleSource;
		this.ResourceType = type;
		this.ResourceName = name;
		this.Language = language;
		this.UpdateHandle = hModuleTarget;
		this.Size = size;
		UpdateModule(hModuleSource, hModuleTarget);
	}

	#endregion

	#region Properties

	public int GetSize()
	{
		return Size;
	}

	public ushort GetLanguage()
	{
		return Language;
	}

	public void SetLanguage(ushort value)
	{
		this.Language = value;
	}

	public ResourceId GetResourceType()
	{
		return this.ResourceType;
	}

	public string GetResourceTypeName()
	{
		return this.ResourceType.GetDisplayName();
	}

	public ResourceId GetResourceName()
	{
		return this.ResourceName;
	}

	public void SetResourceName(ResourceId value)
	{
		this.ResourceName = value;
	}

	#endregion

	#region Methods

	/// <summary>
	/// Wraps Size bytes at the locked address in a native buffer and passes its handle, with the
	/// source module, to WriteToHandle. The finally block disposes the buffer even if WriteToHandle
	/// throws.
	/// </summary>
	internal void UpdateModule(IntPtr hModuleSource, IntPtr hModuleTarget)
	{
		if (hModuleTarget == IntPtr.Zero)
		{
			// hModuleTarget <- IntPtr.Zero isn't a problem or an error.
			// However, it also doesn't have an effect.
			return;
		}
		IntPtr lockedData = Win32Resources.LockResource(hModuleTarget);
		if (lockedData == IntPtr.Zero)
			throw new Win32Exception(Marshal.GetLastWin32Error());
		AlignedNativeBuffer buffer = new AlignedNativeBuffer(lockedData, this.Size);
		try
		{
			WriteToHandle(hModuleSource, buffer.GetHandle());
		}
		finally
		{
			((IDisposable)buffer).Dispose();
		}
	}

	public virtual void UpdateFile(string fileName)
	{
		UpdateFileResource(fileName, this.ResourceType, this.ResourceName, this.Language);
	}

	/// <summary>
	/// The file is loaded as a module only for the read, and FreeLibrary in the finally block
	/// releases it. A failed load arrives in UpdateHandleResource as a zero handle, which throws
	/// there.
	/// </summary>
	internal void UpdateFileResource(string fileName, ResourceId type, ResourceId name, ushort language)
	{
		IntPtr hModuleTarget = IntPtr.Zero;
		try
		{
			hModuleTarget = Win32Resources.LoadLibraryEx(fileName, IntPtr.Zero, 3u);
			UpdateHandleResource(hModuleTarget, type, name, language);
		}
		finally
		{
			if (hModuleTarget != IntPtr.Zero)
			{
				Win32Resources.FreeLibrary(hModuleTarget);
			}
		}
	}

	/// <summary>
	/// Each Win32 step that returns zero throws with the last error, so a type, name and language
	/// combination that is absent fails at FindResourceEx.
	/// </summary>
	internal void UpdateHandleResource(IntPtr hModuleTarget, ResourceId type, ResourceId name, ushort language)
	{
		if (IntPtr.Zero == hModuleTarget)
			throw new Win32Exception(Marshal.GetLastWin32Error());

		IntPtr lpResourceInfo = Win32Resources.FindResourceEx(hModuleTarget, type.GetHandle(), name.GetHandle(), language);
		if (IntPtr.Zero == lpResourceInfo)
			throw new Win32Exception(Marshal.GetLastWin32Error());

		IntPtr lpResourceData = Win32Resources.LoadResource(hModuleTarget, lpResourceInfo);
		if (IntPtr.Zero == lpResourceData)
			throw new Win32Exception(Marshal.GetLastWin32Error());

		IntPtr lpLoadedResource = Win32Resources.LockResource(lpResourceData);
		if (IntPtr.Zero == lpLoadedResource)
			throw new Win32Exception(Marshal.GetLastWin32Error());

		// Size is assigned before the check, so a zero or negative result stays stored even though
		// the method then throws.
		Size = Win32Resources.SizeofResource(hModuleTarget, lpResourceInfo);
		if (Size <= 0)
			throw new Win32Exception(Marshal.GetLastWin32Error());

		AlignedNativeBuffer buffer = new AlignedNativeBuffer(lpLoadedResource, Size);
		try
		{
			// The key fields are replaced before WriteToHandle runs, so they keep the new values
			// even if that call throws.
			this.ResourceType = type;
			this.ResourceName = name;
			this.Language = language;
			WriteToHandle(hModuleTarget, buffer.GetHandle());
		}
		finally
		{
			((IDisposable)buffer).Dispose();
		}
	}

	public byte[] GetBytes()
	{
		return SerializeToBytes();
	}
	/// <summary>
	/// Closing the writer flushes it, and MemoryStream.ToArray still returns the bytes after the
	/// stream is closed.
	/// </summary>
	public byte[] SerializeToBytes()
	{
		MemoryStream memoryStream = new MemoryStream();
		BinaryWriter binaryWriter = new BinaryWriter(memoryStream, Encoding.GetEncoding(1252));
		this.WriteToStream(binaryWriter);
		binaryWriter.Close();

		return memoryStream.ToArray();
	}

	public virtual void SaveFile(string fileName)
	{
		this.SaveFileResource(fileName, this.ResourceType, this.ResourceName, this.Language);
	}

	internal void SaveFileResource(string fileName, ResourceId type, ResourceId name, ushort language)
	{
		byte[] data = this.SerializeToBytes();
		UpdateFileData(fileName, type, name, language, data);
	}

	public virtual void RemoveFile(string fileName)
	{
		RemoveFileResource(fileName, this.ResourceType, this.ResourceName, this.Language);
	}

	internal static void RemoveFileResource(string fileName, ResourceId type, ResourceId name, ushort language)
	{
		// Null data makes UpdateResource delete the entry that matches the type, name and
		// language.
		UpdateFileData(fileName, type, name, language, null);
	}

	/// <summary>
	/// Opens the file with its existing resources kept, applies one UpdateResource and commits. An
	/// empty array is turned into null, so it deletes the entry instead of writing zero bytes.
	/// </summary>
	internal static void UpdateFileData(string fileName, ResourceId type, ResourceId name, ushort language, byte[] data)
	{
		IntPtr handle = Win32Resources.BeginUpdateResource(fileName, false);
		if (handle == IntPtr.Zero)
			throw new Win32Exception(Marshal.GetLastWin32Error());
		try
		{
			if (data != null && data.Length == 0)
				data = null;
			if (!Win32Resources.UpdateResource(handle, type.GetHandle(), name.GetHandle(), language, data, data == null ? 0U : (uint)data.Length))
				throw new Win32Exception(Marshal.GetLastWin32Error());
		}
		catch
		{
			// Passing true discards every pending change before the exception is rethrown.
			Win32Resources.EndUpdateResource(handle, true);
			throw;
		}
		// The changes reach the file only when this commit succeeds.
		if (!Win32Resources.EndUpdateResource(handle, false))
			throw new Win32Exception(Marshal.GetLastWin32Error());
	}

	/// <summary>
	/// Applies all entries through one update handle, so the file is committed once and an
	/// exception from any entry discards the whole batch.
	/// </summary>
	public static void UpdateFileResources(string fileName, IEnumerable<ResourceEntry2> resourcesToUpdate)
	{
		ResourceDataEntry resourceData;
		IntPtr hUpdate = Win32Resources.BeginUpdateResource(fileName, false);
		if (hUpdate == IntPtr.Zero)
			throw new Win32Exception(Marshal.GetLastWin32Error());
		try
		{
			foreach (ResourceEntry2 resourceInfo in resourcesToUpdate)
			{
				resourceData = resourceInfo as ResourceDataEntry;
				if (resourceData != null)
				{
					// A data entry with no unmanaged data sends null, which deletes its resource.
					byte[] p = resourceData.GetUnmanagedData() == null
						? null
						: resourceData.GetUnmanagedData().ToBytes();
					// Data entries pass their image id as the name handle.
					if (!Win32Resources.UpdateResource(hUpdate, resourceData.GetResourceType().GetHandle(),
						new IntPtr((int)resourceData.GetImageId()), resourceData.GetLanguage(), p,
						(uint)(p == null ? 0 : p.Length)))
						throw new Win32Exception(Marshal.GetLastWin32Error());
				}
				else
				{
					byte[] data = resourceInfo.SerializeToBytes();
					if (data != null && data.Length == 0)
						data = null;
					if (!Win32Resources.UpdateResource(hUpdate, resourceInfo.GetResourceType().GetHandle(), resourceInfo.GetResourceName().GetHandle(),
						resourceInfo.GetLanguage(), data, (uint)(data == null ? 0 : data.Length)))
						throw new Win32Exception(Marshal.GetLastWin32Error());
				}
			}
		}
		catch
		{
			Win32Resources.EndUpdateResource(hUpdate, true);
			throw;
		}
		if (!Win32Resources.EndUpdateResource(hUpdate, false))
			throw new Win32Exception(Marshal.GetLastWin32Error());
	}
	#endregion

	#region Abstract

	internal abstract IntPtr WriteToHandle(IntPtr y, IntPtr x);
	internal abstract void WriteToStream(BinaryWriter binaryWriter);
	#endregion
}
