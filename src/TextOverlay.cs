using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Keeps an editable copy of the text of a hosting control. The copy is always present, so that updates still reach it,
///   but the text box remains invisible until asked to show it.
/// </summary>
public sealed class TextOverlay
{
    private readonly DocumentHost m_oHostControl;
    private bool m_bIgnoreTextChangeEvents;
    private TextBox m_oTextBox;

    public TextOverlay(DocumentHost hostControl, bool bReadOnly)
    {
        DocumentHost hostControl2 = hostControl;
        m_oHostControl = hostControl2;
        TextBox textBox = new TextBox
        {
            Multiline = true, // Multi-line support
            WordWrap = true, // Word-wrap
            ScrollBars = ScrollBars.Vertical, // Need scroll bar
            Dock = DockStyle.Fill, // Take up an entire rectangular section
            BorderStyle = BorderStyle.None, // This looks better
            AcceptsReturn = true, // Need carriage return keypresses
            AcceptsTab = !bReadOnly,
            ReadOnly = bReadOnly, // read only control
            Visible = false,
            HideSelection = false,
            Font = hostControl2.Font,
            BackColor = ThemeManager.GetBackgroundColor(),
        };
        SetTextBox(textBox);

        GetTextBox().TextChanged += delegate
        {
        };
        // Every document change rewrites the box, even while it is hidden, so the copy is current
        // whenever it is shown.
        hostControl2.GetDocument().AddTextChanged(delegate (Object sender, SelectionEventArgs e)
        {
            m_bIgnoreTextChangeEvents = true;
            GetTextBox().Font = m_oHostControl.Font;
            // Null content becomes an empty string.
            GetTextBox().Text = m_oHostControl.GetDocument().GetTextContent() ?? String.Empty;
            m_bIgnoreTextChangeEvents = false;
        });
    }

    public TextBox GetTextBox()
    {
        return m_oTextBox;
    }

    private void SetTextBox(TextBox value)
    {
        m_oTextBox = value;
    }

    public bool IsTextBoxVisible()
    {
        return GetTextBox().Visible;
    }

    /// <summary>
    /// Toggles using the text box or the host control to display.
    /// </summary>
    /// <param name="selected">whether or not this object is active (else never visible)</param>
    /// <param name="shouldBe">whether the text box should be shown, else the visibility of the host control</param>
    public void ShowEditor(bool selected, bool shouldBe)
    {
        // Text and font are refreshed before showing. The box is brought to the front before the
        // host is hidden, so the area is never left empty.
        if (selected && shouldBe)
        {
            m_bIgnoreTextChangeEvents = true;
            GetTextBox().Font = m_oHostControl.Font;
            GetTextBox().Text = m_oHostControl.GetDocument().GetTextContent() ?? String.Empty;
            m_bIgnoreTextChangeEvents = false;
            GetTextBox().Visible = true;
            GetTextBox().BringToFront();
            m_oHostControl.Visible = false;
        }
        else
        {
            GetTextBox().Visible = false;
            m_oHostControl.Visible = shouldBe;
        }
    }
}
