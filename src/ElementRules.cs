/*
 * Builds a set of highlighting rules from one XML element. Attributes supply the text, a separator
 * character, a name and a case-sensitivity flag. A "parse" child marks allowed characters in a
 * 256-slot table. The "group/keyword", "comment", "content" and "item" descendants fill three name
 * lookups and an entry list. Merge then folds a template into an existing rule set by combining
 * the allowed characters and putting the template's entries first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public sealed class ElementRules
{
	internal HighlightEngine owner;
	private readonly char m_separator;
	private readonly bool m_caseSensitive;
	private string m_text;
	private readonly string m_name;
	private ArrayList m_entries = new ArrayList();
	private readonly NameLookup m_elementsByName = new NameLookup(false);
	private readonly NameLookup m_referencesById = new NameLookup(false);
	private readonly NameLookup m_referencesByName = new NameLookup(false);
	private readonly bool[] m_allowedChars = new bool[256];

	public ElementRules()
	{
	}

	public ElementRules(XmlElement node)
	{
		if (node.Attributes["name"] != null)
		{
			Text = node.Attributes["name"].InnerText;
		}

		if (node.HasAttribute("grab"))
		{
			// Only the first character of the "grab" value is kept, and an empty value makes the
			// index throw.
			m_separator = node.GetAttribute("grab")[0];
		}

		if (node.Attributes["predef"] != null)
		{
			m_name = node.Attributes["predef"].InnerText;
		}

		if (node.Attributes["binary"] != null)
		{
			// bool.Parse accepts "true" or "false" in any case and throws FormatException on
			// anything else.
			m_caseSensitive = bool.Parse(node.Attributes["binary"].InnerText);
		}

		int it;
		for (it = 0; it < AllowedChars.Length; it++)
		{
			AllowedChars[it] = false;
		}

		if (node["parse"] != null)
		{
			string text = node["parse"].InnerText;
			for (it = 0; it < text.Length; it++)
			{
				char c = text[it];
				// Each character's code is the table index, so a character above 255 in "parse"
				// throws IndexOutOfRangeException.
				AllowedChars[(int)c] = true;
			}
		}

		// The lookups are rebuilt only after "binary" has been read, because their argument
		// depends on it. With "binary" absent, IsCaseSensitive is false and each lookup receives
		// true.
		m_elementsByName = new NameLookup(!IsCaseSensitive);
		m_referencesById = new NameLookup(!IsCaseSensitive);
		m_referencesByName = new NameLookup(!IsCaseSensitive);

		// GetElementsByTagName searches all descendants, so nested "group" or "keyword" elements
		// are picked up too.
		foreach (XmlElement group in node.GetElementsByTagName("group"))
		{
			CellStyle style = new CellStyle(group);
			foreach (XmlElement keyword in group.GetElementsByTagName("keyword"))
			{
				// Each keyword's text is assigned its group's style, so a keyword listed in two
				// groups ends with whichever is assigned last.
				ElementsByName[keyword.Attributes["text"].InnerText] = style;
			}
		}

		foreach (XmlElement comment in node.GetElementsByTagName("comment"))
		{
			Entries.Add(new XmlPatternRule(comment));
		}

		foreach (object content in node.GetElementsByTagName("content"))
		{
			XmlEntry entry = new XmlEntry((XmlElement)content);
			ReferencesById[entry.GetText()] = entry;
		}

		foreach (object item in node.GetElementsByTagName("item"))
		{
			XmlEntry entry = new XmlEntry((XmlElement)item);
			ReferencesByName[entry.GetText()] = entry;
		}
	}

	public ArrayList Entries
	{
		get { return m_entries; }
		private set { m_entries = value; }
	}

	public NameLookup ElementsByName
	{
		get { return m_elementsByName; }
	}

	public NameLookup ReferencesById
	{
		get { return m_referencesById; }
	}

	public NameLookup ReferencesByName
	{
		get { return m_referencesByName; }
	}

	public bool[] AllowedChars
	{
		get { return m_allowedChars; }
	}

	public char Separator
	{
		get { return m_separator; }
	}

	public bool IsCaseSensitive
	{
		get { return m_caseSensitive; }
	}

	public string Text
	{
		get { return m_text; }
		set { m_text = value; }
	}

	public string Name
	{
		get { return m_name; }
	}

	/// <summary>
	/// If this instance has entries [A, B] and Template has [T], the result is [T, A, B]. Cloning
	/// the template's list keeps later additions here out of the template, although the entry
	/// objects themselves are shared.
	/// </summary>
	public void Merge(ElementRules Template)
	{
		for (int it = 0; it < AllowedChars.Length; it++)
		{
			// Each slot is ORed in place, so a character allowed by either rule set stays allowed.
			ref bool flag = ref AllowedChars[it];
			flag |= Template.AllowedChars[it];
		}

		ArrayList entries = Entries;
		Entries = (ArrayList)Template.Entries.Clone();
		Entries.AddRange(entries);
	}
}
