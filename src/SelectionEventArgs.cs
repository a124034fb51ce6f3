/*
 * Event data with four settable properties: a TextBuffer exposed as Node2, an integer Offset, a
 * string Content and a TotalLines count. Until they are set, each holds its type's zero or null.
 */
using System;
using System.Windows.Forms;

public sealed class SelectionEventArgs : EventArgs
{
	private TextBuffer m_node;
	private int m_caretOffset;
	private string m_text;
	private int m_totalLines;

	public SelectionEventArgs()
	{
	}

	public TextBuffer Node2
	{
		get { return m_node; }
		set { m_node = value; }
	}

	public int Offset
	{
		get { return m_caretOffset; }
		set { m_caretOffset = value; }
	}

	public string Content
	{
		get { return m_text; }
		set { m_text = value; }
	}

	public int TotalLines
	{
		get { return m_totalLines; }
		set { m_totalLines = value; }
	}
}
