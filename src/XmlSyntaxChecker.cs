/*
 * Builds folding ranges for XML text. The buffer's text is read with XmlTextReader, and each
 * non-empty element start is pushed on a stack; the matching end tag pops it and adds a range when
 * the element spans more than one line. Comments that span several lines get their own range. Any
 * exception while reading discards the partial list and falls back to the ranges the buffer's
 * outline already holds, so malformed text keeps its previous folding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

public sealed class XmlSyntaxChecker : IOutlineSource
{
	public XmlSyntaxChecker()
	{
	}

	private bool showAttributes;

	public List<TextRange> GetOutlineItems(TextBuffer buffer)
	{
		XmlTextReader reader;
		List<TextRange> list = new List<TextRange>();
		try
		{
			reader = new XmlTextReader(new StringReader(buffer.GetText()));
			// A null resolver stops the reader from fetching external entities or DTDs while it
			// parses the buffer.
			reader.XmlResolver = null;
			Stack stack = new Stack();
			while (reader.Read())
			{
				XmlNodeType nodeType = reader.NodeType;
				if (nodeType != XmlNodeType.Element)
				{
					if (nodeType != XmlNodeType.EndElement)
					{
						if (nodeType == XmlNodeType.Comment)
						{
							this.AddCommentRegion(buffer, list, reader);
						}
					}
					else
					{
						// End tags pop in reverse order of their starts, so the popped entry is
						// the element that this tag closes.
						QualifiedName node = (QualifiedName)stack.Pop();
						this.AddElementRegion(buffer, list, reader, node);
					}
				}
				else if (!reader.IsEmptyElement)
				{
					// Self-closing elements are not pushed, because they produce no EndElement
					// that would pop them.
					QualifiedName value = this.ReadElementStart(reader);
					stack.Push(value);
				}
			}
		}
		catch (Exception)
		{
			// The existing outline ranges are returned in a new list instead of the partial
			// results.
			return new List<TextRange>(buffer.GetOutline().GetRanges());
		}
		return list;
	}

	private static string EscapeAttributeValue(string value, char quoteChar)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(value);
		// These replacements run in a fixed order, each working on the output of the one before.
		// After them, only the replacement for the value's own quote character is applied.
		stringBuilder.Replace(StringTable.Get(2071037144), StringTable.Get(2070972759));
		stringBuilder.Replace(StringTable.Get(2071064081), StringTable.Get(2070972763));
		stringBuilder.Replace(StringTable.Get(2070972750), StringTable.Get(2070972790));
		if (quoteChar == '"')
		{
			stringBuilder.Replace(StringTable.Get(2071040139), StringTable.Get(2070972793));
		}
		else
		{
			stringBuilder.Replace(StringTable.Get(2071051978), StringTable.Get(2070972782));
		}
		return stringBuilder.ToString();
	}

	private void AddCommentRegion(TextBuffer buffer, List<TextRange> ranges, XmlTextReader reader)
	{
		if (reader.Value != null)
		{
			// Only the comment's inner text is split on '\n', and one-line comments get no range.
			string[] lines = reader.Value.Replace(StringTable.Get(2071051571), StringTable.Get(2071068345)).Split(new char[]{'\n'});
			if (lines.Length > 1)
			{
				// LinePosition is 1-based and points just after the four-character opener, so a
				// comment starting at column 1 gives 5 - 5 = 0.
				int startColumn = reader.LinePosition - 5;
				int startLine = reader.LineNumber - 1;
				// Adds 3 for the closing delimiter, so a last line of 4 characters ends at column
				// 7.
				int endColumn = lines[lines.Length - 1].Length + 3;
				int endLine = startLine + lines.Length - 1;
				string text = StringTable.Get(2071065965) + lines[0] + StringTable.Get(2071066256);
				TextRange item = new TextRange(buffer, startLine, startColumn, endLine, endColumn, ItemStatus.Expanded, text);
				ranges.Add(item);
			}
		}
	}

	private void AddElementRegion(TextBuffer buffer, List<TextRange> ranges, XmlTextReader reader, QualifiedName node)
	{
		// This is the zero-based line of the end tag, and a range is added only when it lies past
		// the start line.
		int endLine = reader.LineNumber - 1;
		if (endLine > node.GetLine())
		{
			// LinePosition points at the name after the two-character end-tag opener. An end tag
			// for "ab" at column 1 gives 3 + 2 = 5, just past its closing character.
			int endColumn = reader.LinePosition + node.GetName().Length;
			TextRange item = new TextRange(buffer, node.GetLine(), node.GetColumn(), endLine, endColumn, ItemStatus.Expanded, node.GetCollapsedText());
			ranges.Add(item);
		}
	}

	private QualifiedName ReadElementStart(XmlTextReader reader)
	{
		// Line and column are stored zero-based. LinePosition points at the element name, so
		// subtracting 2 lands on the opening character, and a tag at column 1 gives 0.
		QualifiedName name = new QualifiedName(reader.Prefix, reader.LocalName, reader.LineNumber - 1, reader.LinePosition - 2);
		// Attributes appear in the collapsed text only when showAttributes is set and the element
		// actually has attributes.
		if (this.showAttributes && reader.HasAttributes)
		{
			name.SetCollapsedText(StringTable.Get(2071064081) + name.GetName() + StringTable.Get(2071040393) + this.FormatAttributes(reader) + StringTable.Get(2070972750));
		}
		else
		{
			name.SetCollapsedText(StringTable.Get(2071064081) + name.GetName() + StringTable.Get(2070972750));
		}
		return name;
	}

	private string FormatAttributes(XmlTextReader reader)
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		for (int i = 0; i < reader.AttributeCount; i++)
		{
			// Moving to each attribute leaves the reader on the last one, and the next Read in
			// GetOutlineItems still advances to the following node.
			reader.MoveToAttribute(i);
			stringBuilder.Append(reader.Name);
			stringBuilder.Append('=');
			stringBuilder.Append(reader.QuoteChar.ToString());
			stringBuilder.Append(EscapeAttributeValue(reader.Value, reader.QuoteChar));
			stringBuilder.Append(reader.QuoteChar.ToString());
			// Attributes are separated by a single space, with none after the last.
			if (i < reader.AttributeCount - 1)
			{
				stringBuilder.Append(' ');
			}
		}
		return stringBuilder.ToString();
	}
}
