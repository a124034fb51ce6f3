/*
 * Builds a HighlightEngine from an XML definition. The input is read through a reader validating
 * against a schema from an embedded resource, then loaded into an XmlDocument. Root attributes and
 * child elements are then copied into the engine. Collected schema messages are raised afterwards,
 * and every failure is rethrown with a localized message that keeps the original as inner
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Text;

public static class ConfigLoader {

	/// <summary>Reads a highlighting definition from an XML reader.</summary>
	/// <param name="reader">A reader for the definition to read.</param>
	/// <returns>The highlighting engine built from the definition.</returns>
	public static HighlightEngine LoadConfig(XmlReader reader) {
		try {
			// Stays null until the first event arrives, so null later means no messages were
			// collected.
			List<ValidationEventArgs> status = null;

			var settings = new XmlReaderSettings();
			var schemaStream = typeof(ConfigLoader).Assembly.GetManifestResourceStream(StringTable.Get(2070973680));
			settings.Schemas.Add(string.Empty, new XmlTextReader(schemaStream));

			// Collects schema set messages instead of stopping at the first one.
			settings.Schemas.ValidationEventHandler += delegate(object sender, ValidationEventArgs e) {
				if (status == null) {
					status = new List<ValidationEventArgs>();
				}
				status.Add(e);
			};
			settings.ValidationType = ValidationType.Schema;

			var validatingReader = XmlReader.Create(reader, settings);

			var root = new XmlDocument();
			root.Load(validatingReader);

			var baseCatalog = new HighlightEngine(root.DocumentElement.Attributes[StringTable.Get(2071062540)].InnerText);

			if (root.DocumentElement.HasAttribute(StringTable.Get(2070973469))) {
				// Splits on either separator, e.g. "a;b|c" becomes a, b and c.
				baseCatalog.SetKeywords(root.DocumentElement.GetAttribute(StringTable.Get(2070973469)).Split(';', '|'));
			}

			if (root.DocumentElement.HasAttribute(StringTable.Get(2070973454))) {
				baseCatalog.SetName(root.DocumentElement.GetAttribute(StringTable.Get(2070973454)));
			}

			if (root.DocumentElement[StringTable.Get(2070973500)] != null) {
				foreach (XmlElement mimeTypeNode in root.DocumentElement[StringTable.Get(2070973500)].ChildNodes) {
					// Each child supplies a key and a value for the engine's attribute map; a
					// repeated key overwrites the earlier value.
					baseCatalog.GetAttributes()[mimeTypeNode.Attributes[StringTable.Get(2071062540)].InnerText] = mimeTypeNode.Attributes[StringTable.Get(2070973485)].InnerText;
				}
			}
			if (root.DocumentElement[StringTable.Get(2070973521)] != null) {
				baseCatalog.SetBaseStyle(new CellStyle(root.DocumentElement[StringTable.Get(2070973521)]));
			}
			// GetElementsByTagName matches descendants at any depth, in document order, not only
			// direct children.
			foreach (XmlElement formatNode in root.DocumentElement.GetElementsByTagName(StringTable.Get(2071037425))) {
				baseCatalog.AddSegment(new ElementRules(formatNode));
			}

			reader.Close();

			// Messages are joined one per line into a single exception, which the catch below
			// wraps again.
			if (status != null) {
				var sb = new StringBuilder();
				foreach (var vae in status) {
					sb.AppendLine(vae.Message);
				}
				throw new Exception(sb.ToString());
			}

			return baseCatalog;
		} catch (Exception ex) {
			throw new Exception(LocalizedStrings.ConfigLoadError(), ex);
		}
	}
}
