/*
 * Keeps a text together with three ASCII byte forms of it: as written, lowercased and uppercased.
 * Setting the text or the case flag recomputes all three through UpdateBytes, but the case flag
 * does not change what is computed. The enabled flag, raw data and source are stored exactly as
 * given and never affect the bytes.
 */
using System;
using System.Text;

/// <summary>
/// Holds a text together with its ASCII bytes in original, lower and upper case.
/// </summary>
public sealed class EncodedText
{
	private bool enabled;
	private byte[] asciiBytes;
	private byte[] lowerBytes;
	private byte[] upperBytes;
	private bool caseInsensitive;
	private string text;
	private byte[] rawData;
	private TextSource source;

	// Public Constructors
	public EncodedText()
	{
	}

	public bool IsEnabled()
	{
		return this.enabled;
	}

	public void SetEnabled(bool x)
	{
		this.enabled = x;
	}

	internal byte[] GetAsciiBytes()
	{
		return this.asciiBytes;
	}

	private void SetAsciiBytes(byte[] x)
	{
		this.asciiBytes = x;
	}

	internal byte[] GetLowerBytes()
	{
		return this.lowerBytes;
	}

	private void SetLowerBytes(byte[] x)
	{
		this.lowerBytes = x;
	}

	internal byte[] GetUpperBytes()
	{
		return this.upperBytes;
	}

	private void SetUpperBytes(byte[] x)
	{
		this.upperBytes = x;
	}

	public bool IsCaseInsensitive()
	{
		return this.caseInsensitive;
	}

	public void SetCaseInsensitive(bool x)
	{
		this.caseInsensitive = x;
		this.UpdateBytes();
	}

	public string GetText()
	{
		return this.text;
	}

	public void SetText(string x)
	{
		this.text = x;
		this.UpdateBytes();
	}

	public byte[] GetRawData()
	{
		return this.rawData;
	}

	public void SetRawData(byte[] x)
	{
		this.rawData = x;
	}

	public TextSource GetSource()
	{
		return this.source;
	}

	public void SetSource(TextSource x)
	{
		this.source = x;
	}

	private void UpdateBytes()
	{
		// Null text yields three empty arrays. Non-ASCII characters become '?', and
		// ToLower/ToUpper use the current culture, so "Ab" gives 65 98, 97 98 and 65 66.
		String str = this.GetText() != null ? this.GetText() : string.Empty;
		this.SetAsciiBytes(System.Text.Encoding.ASCII.GetBytes(str));
		this.SetLowerBytes(System.Text.Encoding.ASCII.GetBytes(str.ToLower()));
		this.SetUpperBytes(System.Text.Encoding.ASCII.GetBytes(str.ToUpper()));
	}
}
