/*
 * Reads a pattern rule from an XML element: an optional alias and separator, an id, a
 * case-sensitivity flag, a required start child and an optional end child. The text of each child
 * becomes the start or end character array. CellStyle objects are built from the element and from
 * each child, with the root style passed to the child styles. The handler and active flag are not
 * read from XML; other callers set them later.
 */
using System.Xml;

/// <summary>XML 形式で表されたコンテンツの種類の情報を表します。</summary>
public sealed class XmlPatternRule {
	private CellStyle startStyle;
	private CellStyle endStyle;
	private ElementRules handler;
	private bool active;
	private readonly bool caseSensitive;
	/// <summary>
	/// Null when the start element lacks the attribute, so callers can tell an unset flag from
	/// false.
	/// </summary>
	private readonly bool? strict;
	private readonly bool startFlag;
	private readonly bool endFlag;
	private readonly CellStyle root;
	private readonly char[] startChars;
	private readonly char[] endChars;
	private readonly string id;
	private readonly string alias;
	private readonly char separator;
	/// <summary>XML 要素から新しい <see cref="XmlPatternRule"/> クラスのインスタンスを初期化します。</summary>
	public XmlPatternRule(XmlElement x) {
		root = new CellStyle(x);
		if (x.HasAttribute(StringTable.Get(2070972667))) {
			alias = x.GetAttribute(StringTable.Get(2070972667));
		}
		if (x.HasAttribute(StringTable.Get(2070971218))) {
			// Only the first character is kept; an empty attribute value throws
			// IndexOutOfRangeException.
			separator = x.GetAttribute(StringTable.Get(2070971218))[0];
		}
		// XmlElement.GetAttribute returns an empty string when the attribute is absent, so id is
		// never null.
		id = x.GetAttribute(StringTable.Get(2071062540));
		if (x.HasAttribute(StringTable.Get(2070972654))) {
			// bool.Parse accepts only true or false, ignoring case, and throws FormatException on
			// any other text.
			caseSensitive = bool.Parse(x.GetAttribute(StringTable.Get(2070972654)));
		}
		// The start child is required; if it is missing, the indexer returns null and this line
		// throws NullReferenceException.
		startChars = x[StringTable.Get(2070972446)].InnerText.ToCharArray();
		startStyle = new CellStyle(x[StringTable.Get(2070972446)], GetRoot());
		if (x[StringTable.Get(2070972446)].HasAttribute(StringTable.Get(2070972418))) {
			startFlag = bool.Parse(x[StringTable.Get(2070972446)].GetAttribute(StringTable.Get(2070972418)));
		}
		if (x[StringTable.Get(2070972446)].HasAttribute(StringTable.Get(2070972467))) {
			strict = new bool?(bool.Parse(x[StringTable.Get(2070972446)].GetAttribute(StringTable.Get(2070972467))));
		}
		// Without an end child, endChars stays null and GetEndPattern falls back to the root
		// style.
		if (x[StringTable.Get(2070972461)]!=null) {
			endChars = x[StringTable.Get(2070972461)].InnerText.ToCharArray();
			endStyle = new CellStyle(x[StringTable.Get(2070972461)], GetRoot());
			if (x[StringTable.Get(2070972461)].HasAttribute(StringTable.Get(2070972418))) {
				endFlag = bool.Parse(x[StringTable.Get(2070972461)].GetAttribute(StringTable.Get(2070972418)));
			}
		}
	}
	internal ElementRules GetHandler() {
		return handler;
	}
	internal void SetHandler(ElementRules x) {
		handler = x;
	}
	public bool IsActive() {
		return active;
	}
	public void SetActive(bool x) {
		active = x;
	}
	public bool ReadCaseSensitive() {
		return caseSensitive;
	}
	public bool? GetStrictFlag() {
		return strict;
	}
	public bool ReadStartFlag() {
		return startFlag;
	}
	public bool ReadEndFlag() {
		return endFlag;
	}
	public CellStyle GetRoot() {
		return root;
	}
	public CellStyle GetStartPattern() {
		if (startStyle==null) {
			return GetRoot();
		}
		return startStyle;
	}
	public CellStyle GetEndPattern() {
		if (endStyle==null) {
			return GetRoot();
		}
		return endStyle;
	}
	public char[] GetStartChars() {
		return startChars;
	}
	public char[] GetEndChars() {
		return endChars;
	}
	public string GetId() {
		return id;
	}
	public string GetAlias() {
		return alias;
	}
	public char GetSeparator() {
		return separator;
	}
}
