/// <summary> Whether an <see cref="EncodedText"/> was given as text or as raw data. </summary>
public enum TextSource
{
	Text,
	RawData
}
