/*
 * Holds a resource's raw bytes in data, set through SetData or by WriteToHandle, which copies Size
 * bytes from unmanaged memory at pThis. WriteToStream writes those bytes out unchanged.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

public class RawResource : ResourceEntry2
{
    #region --CONSTRUCTORS & DESTRUCTORS --

    public RawResource(IntPtr pBase, IntPtr pThis, ResourceId resourceType, ResourceId resourceName, ushort language, int size)
        : base (pBase, pThis, resourceType, resourceName, language, size)
    {
    }

    public RawResource(ResourceId resourceType, ResourceId resourceName, ushort language)
    {
        ResourceType = resourceType;
        ResourceName = resourceName;
        Language = language;
    }

    #endregion

    protected byte[] data;

    public byte[] GetData()
    {
        return data;
    }

    public void SetData(byte[] value)
    {
        data = value;
    }
    internal override IntPtr WriteToHandle(IntPtr pBase, IntPtr pThis)
    {
        // With Size zero nothing is copied and data keeps its previous value.
        if (Size > 0)
        {
            data = new byte[Size];
            Marshal.Copy(pThis, data, 0, data.Length);
        }
        // Returns pThis advanced by Size bytes, the position just past this resource's bytes.
        return new IntPtr(pThis.ToInt64() + Size);
    }

    internal override void WriteToStream(BinaryWriter bw)
    {
        bw.Write(data);
    }
}
