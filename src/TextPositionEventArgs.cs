/*
 * Event data carrying a text and a point. Both are fixed in the constructor through private
 * setters, so handlers can only read them.
 */
using System;
using System.Drawing;

public sealed class TextPositionEventArgs : EventArgs
{
    private string m_sText;
    private Point m_oPosition;

    public TextPositionEventArgs(string sText, Point oPosition)
    {
        SetText(sText);
        SetPosition(oPosition);
    }

    public string GetText()
    {
        return m_sText;
    }

    private void SetText(string value)
    {
        m_sText = value;
    }

    public Point GetPosition()
    {
        return m_oPosition;
    }

    private void SetPosition(Point value)
    {
        m_oPosition = value;
    }
}
