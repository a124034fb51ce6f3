/*
 * Holds the editor's display, indentation, font and colour settings, each starting at a default,
 * and builds an instance from a saved JSON file. Load first creates the defaults and then lets
 * Json.NET overwrite only the members the file names, so a partial file changes just those
 * settings. The colour styles carry JsonIgnore and the encoding sits in a private field behind get
 * and set methods, so neither is read from the file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using TextEditorPlus.Common;
using TextEditorPlus.Document;

/// <summary>
/// The text editor's settings: display flags, indentation, font and the colours of each part.
/// </summary>
public sealed class TextEditorProperties
{
	/// <summary>
	/// Kept out of the public properties, so Json.NET neither writes nor populates it; only
	/// SetEncoding changes it.
	/// </summary>
	private Encoding encoding = Encoding.UTF8;

	public bool AllowCaretBeyondEOL { get; set; }
	public bool CaretLine { get; set; }
	public bool EnableFolding { get; set; } = true;
	public bool ShowEOLMarker { get; set; }
	public bool ShowLineNumbers { get; set; } = true;
	public bool ShowSpaces { get; set; }
	public bool ShowTabs { get; set; }
	public bool ShowVerticalRuler { get; set; }
	public bool ShowInvalidLines { get; set; }
	public int VerticalRulerColumn { get; set; } = 80;
	public int TabIndent { get; set; } = 4;
	public int IndentationSize { get; set; } = 4;
	public bool ConvertTabsToSpaces { get; set; }
	public IndentStyle IndentStyle { get; set; } = IndentStyle.Smart;
	public LineViewerStyle LineViewerStyle { get; set; } = LineViewerStyle.None;
	public BracketMatchingStyle BracketMatchingStyle { get; set; } = BracketMatchingStyle.After;
	/// <summary>
	/// Environment.NewLine gives "\r\n" on Windows and "\n" on Unix-like systems, unless the
	/// settings file supplies a value.
	/// </summary>
	public string LineTerminator { get; set; } = Environment.NewLine;
	/// <summary>
	/// The float constructor measures in points, so the default is a 10 point generic monospace
	/// font.
	/// </summary>
	public Font Font { get; set; } = new Font(FontFamily.GenericMonospace, 10f);

	/// <summary>
	/// SystemColors are read when the instance is built, so these defaults follow the system colour
	/// scheme at that moment.
	/// </summary>
	[JsonIgnore] public CellStyle DefaultColor { get; set; } = new CellStyle(SystemColors.WindowText, SystemColors.Window, false, false);
	[JsonIgnore] public CellStyle SelectionColor { get; set; } = new CellStyle(SystemColors.HighlightText, SystemColors.Highlight, false, false);
	[JsonIgnore] public CellStyle CaretMarkerColor { get; set; } = new CellStyle(Color.WhiteSmoke, false, false);
	[JsonIgnore] public CellStyle CaretLineColor { get; set; } = new CellStyle(SystemColors.ControlLight, SystemColors.Window, false, false);
	[JsonIgnore] public CellStyle LineNumbersColor { get; set; } = new CellStyle(SystemColors.ControlDark, SystemColors.Window, false, false);
	[JsonIgnore] public CellStyle FoldLineColor { get; set; } = new CellStyle(SystemColors.ControlDark, false, false);
	[JsonIgnore] public CellStyle FoldMarkerColor { get; set; } = new CellStyle(SystemColors.WindowText, SystemColors.Window, false, false);
	[JsonIgnore] public CellStyle SelectedFoldLineColor { get; set; } = new CellStyle(SystemColors.WindowText, false, false);
	[JsonIgnore] public CellStyle EOLMarkersColor { get; set; } = new CellStyle(SystemColors.ControlLight, SystemColors.Window, false, false);
	[JsonIgnore] public CellStyle SpaceMarkersColor { get; set; } = new CellStyle(SystemColors.ControlLight, SystemColors.Window, false, false);
	[JsonIgnore] public CellStyle TabMarkersColor { get; set; } = new CellStyle(SystemColors.ControlLight, SystemColors.Window, false, false);
	[JsonIgnore] public CellStyle InvalidLinesColor { get; set; } = new CellStyle(Color.Red, false, false);
	[JsonIgnore] public CellStyle VRulerColor { get; set; } = new CellStyle(SystemColors.ControlLight, SystemColors.Window, false, false);

	public Encoding GetEncoding()
	{
		return encoding;
	}

	/// <summary>
	/// The value is stored as given, with no null check, so SetEncoding(null) makes GetEncoding
	/// return null.
	/// </summary>
	public void SetEncoding(Encoding value)
	{
		encoding = value;
	}

	/// <summary>
	/// Reads the settings saved as JSON under the class name in the given directory; a directory
	/// without that file gives the defaults.
	/// </summary>
	public static TextEditorProperties Load(string directory)
	{
		TextEditorProperties properties = new TextEditorProperties();
		// For directory "cfg" this is "cfg/TextEditorProperties.json", joined with the platform's
		// separator.
		string file = Path.Combine(directory, nameof(TextEditorProperties) + ".json");
		if (File.Exists(file))
		{
			// Members missing from the JSON keep the defaults set above; malformed JSON makes
			// Json.NET throw, and Load does not catch it.
			JsonConvert.PopulateObject(File.ReadAllText(file), properties);
		}
		return properties;
	}
}
