using System.Collections.Generic;
using System.Text;

/// <summary>
/// Writes edited values into a form property. The value is marked as edited (IsEnabled false), so
/// the form writer encodes it from its kind instead of copying the bytes it was read from.
/// </summary>
internal static class AttributeValues
{
	public static bool IsInteger(ValueDescriptor value)
	{
		return value != null && (value.Kind == ValueTag.Int8 || value.Kind == ValueTag.Int16 || value.Kind == ValueTag.Int32 || value.Kind == ValueTag.Int64);
	}

	/// <summary>
	/// The kind becomes the smallest integer kind that holds the number, as the form writer
	/// would store it; for example 100 is Int8 and 200 is Int16.
	/// </summary>
	public static void SetValue(ValueDescriptor value, int number)
	{
		if (number >= sbyte.MinValue && number <= sbyte.MaxValue)
		{
			value.Kind = ValueTag.Int8;
		}
		else if (number >= short.MinValue && number <= short.MaxValue)
		{
			value.Kind = ValueTag.Int16;
		}
		else
		{
			value.Kind = ValueTag.Int32;
		}
		value.Offset = number;
		value.IsEnabled = false;
	}

	public static void SetValue(ValueDescriptor value, bool flag)
	{
		value.Kind = flag ? ValueTag.True : ValueTag.False;
		value.IsEnabled = false;
	}

	/// <summary>
	/// The real keeps its own kind (Extended, Single, Currency, Date or Double).
	/// </summary>
	public static void SetValue(ValueDescriptor value, double real)
	{
		value.Ratio = real;
		value.IsEnabled = false;
	}

	public static void SetValue(ValueDescriptor value, List<string> names)
	{
		value.Kind = ValueTag.Set;
		value.Names = names;
		value.IsEnabled = false;
	}

	/// <summary>
	/// An identifier stays an identifier. Other text kinds are kept unless the text no longer fits:
	/// a short string longer than 255 bytes becomes a long string, and text outside code page
	/// 1252 becomes a wide string. Any other kind becomes a long string.
	/// </summary>
	public static void SetValue(ValueDescriptor value, string text)
	{
		text = text ?? string.Empty;
		if (value.Kind != ValueTag.Ident)
		{
			if (!value.IsStringKind())
			{
				value.Kind = ValueTag.LString;
			}
			if ((value.Kind == ValueTag.String || value.Kind == ValueTag.LString) && Encoding.GetEncoding(1252).GetString(Encoding.GetEncoding(1252).GetBytes(text)) != text)
			{
				value.Kind = ValueTag.WString;
			}
			else if (value.Kind == ValueTag.String && text.Length > 255)
			{
				value.Kind = ValueTag.LString;
			}
		}
		value.Label = text;
		value.IsEnabled = false;
	}
}
