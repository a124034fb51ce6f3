/*
 * Keeps a manifest either as raw bytes read from a module or as a parsed XmlDocument. Raw bytes
 * are parsed lazily by GetXmlDocument. Setting a document drops the raw bytes, and reading from a
 * handle drops the document. When both exist, WriteToStream writes the document.
 */
using System;
using System.Xml;

/// <summary>
/// Manages Manifest Resource.
/// </summary>
public sealed class ManifestResource : ResourceEntry2
{
    private byte[] m_oManifest;
    private XmlDocument m_oXmlDocument;

    public ManifestResource(IntPtr hModule, IntPtr lpRes, ResourceId type, ResourceId name, ushort language, int size) : base(hModule, lpRes, type, name, language, size)
    {
    }

    public ManifestResource() : this(Win32Resources.ManifestId.CreateProcess)
    {
    }

    public ManifestResource(Win32Resources.ManifestId id) : base(IntPtr.Zero, IntPtr.Zero, new ResourceId(Win32Resources.ResourceTypes.RT_MANIFEST), new ResourceId((uint)id), 0, 0)
    {
        m_oXmlDocument = new XmlDocument();
        m_oXmlDocument.LoadXml(StringTable.epw(2071043501));
        // Size counts UTF-8 bytes, not characters, matching exactly what WriteToStream emits for
        // the document.
        Size = System.Text.Encoding.UTF8.GetBytes(m_oXmlDocument.OuterXml).Length;
    }

    private static byte[] Bom = { 0xEF, 0xBB, 0xBF };

    public XmlDocument GetXmlDocument()
    {
        if (m_oXmlDocument == null && m_oManifest != null)
        {
            // A leading UTF-8 byte order mark EF BB BF is skipped so LoadXml sees only text;
            // buffers shorter than three bytes are decoded whole.
            bool hasUtf8Bom = m_oManifest.Length >= 3 && m_oManifest[0] == Bom[0] && m_oManifest[1] == Bom[1] && m_oManifest[2] == Bom[2];
            var xml = System.Text.Encoding.UTF8.GetString(m_oManifest, hasUtf8Bom ? 3 : 0, hasUtf8Bom ? m_oManifest.Length - 3 : m_oManifest.Length);

            m_oXmlDocument = new XmlDocument();
            m_oXmlDocument.LoadXml(xml);
        }
        return m_oXmlDocument;
    }

    public void SetXmlDocument(XmlDocument manifest)
    {
        m_oXmlDocument = manifest;
        m_oManifest = null;
        Size = System.Text.Encoding.UTF8.GetBytes(m_oXmlDocument.OuterXml).Length;
    }

    public Win32Resources.ManifestId GetId()
    {
        // The name's handle holds the ordinal, which is narrowed to Int32 before the cast to the
        // id enum.
        return (Win32Resources.ManifestId)(Int32)((IntPtr)ResourceName.GetHandle());
    }

    public void SetId(Win32Resources.ManifestId id)
    {
        ResourceName = new ResourceId((IntPtr)(Int32)id);
    }

    internal override IntPtr WriteToHandle(IntPtr hModule, IntPtr lpRes)
    {
        // Copies Size bytes from lpRes into a fresh raw buffer and discards any parsed document;
        // with Size zero nothing is copied, and the returned pointer advances by Size either way.
        if (Size > 0)
        {
            m_oXmlDocument = null;
            m_oManifest = new byte[Size];
            System.Runtime.InteropServices.Marshal.Copy(lpRes, m_oManifest, 0, m_oManifest.Length);
        }
        return new System.IntPtr(lpRes.ToInt64() + Size);
    }

    internal override void WriteToStream(System.IO.BinaryWriter w)
    {
        // The parsed document takes precedence over raw bytes; with neither present nothing is
        // written.
        if (m_oXmlDocument != null)
        {
            w.Write(System.Text.Encoding.UTF8.GetBytes(m_oXmlDocument.OuterXml));
        }
        else if (m_oManifest != null)
        {
            w.Write(m_oManifest);
        }
    }

    public void SetFromText(System.String lpFileName, Win32Resources.ManifestId id)
    {
        UpdateFileResource(lpFileName, new ResourceId(Win32Resources.ResourceTypes.RT_MANIFEST), new ResourceId((UInt32)id), 0);
    }
}
