/*
 * Checks whether bytes parse as an XML document with a root element. Decoding follows the byte
 * order mark: UTF-16 little-endian after FF FE, UTF-8 otherwise, with trailing NUL characters
 * trimmed.
 */
using System;
using System.Xml;

public static class XmlChecker
{
	public static bool IsValidXml(byte[] x) {
		if (x == null || x.Length == 0)
			return false;
		try {
			// A null XmlResolver keeps the parser from fetching external resources such as DTDs.
			XmlDocument xmlDocument = new XmlDocument { XmlResolver = null };
			xmlDocument.LoadXml(DecodeText(x));
			return xmlDocument.DocumentElement != null;
		}
		catch (XmlException) {
			// Only XmlException counts as invalid; any other exception propagates.
			return false;
		}
	}

	public static string DecodeText(byte[] data)
	{
		if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
			return System.Text.Encoding.Unicode.GetString(data, 2, data.Length - 2).TrimEnd('\0');
		if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
			return System.Text.Encoding.UTF8.GetString(data, 3, data.Length - 3).TrimEnd('\0');
		return System.Text.Encoding.UTF8.GetString(data).TrimEnd('\0');
	}
}
