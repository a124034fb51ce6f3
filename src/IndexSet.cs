using System.Collections.Generic;
using System.Xml;

/// <summary>A set of selected line indexes.</summary>
public sealed class IndexSet
{
    /// <summary>The selected indexes.</summary>
    private List<int> indices = new();

    public IndexSet()
    {
    }

    #region Public methods

    /// <summary>Create an instance based on an XML element.</summary>
    public IndexSet(XmlElement element)
    {
        // Each child element must carry the index attribute holding an integer; otherwise parsing
        // throws.
        foreach (XmlElement child in element.ChildNodes)
            GetIndices().Add(int.Parse(child.Attributes[StringTable.epw(2071033577)].InnerText));
    }

    public IndexSet(List<int> indices) => SetIndices(indices);

    #endregion Public methods

    #region Public properties

    public List<int> GetIndices() => indices;

    /// <summary>Sets the selected indexes.</summary>
    public void SetIndices(List<int> value) => indices = value;

    #endregion Public properties

    #region Public methods
    /// <summary>Removes indexes that are outside of the text.</summary>
    public void RemoveOutOfRange(TextBuffer text)
    {
        for (var i = 0; i < GetIndices().Count; i++)
        {
            var index = GetIndices()[i];
            // Valid indexes run from zero up to one less than the count the text reports.
            if (index < 0 || index >= text.GetLineCount())
            {
                GetIndices().RemoveAt(i);
                // Steps back so the element that moved into the freed slot is checked too.
                --i;
            }
        }
    }

    #endregion Public methods

    #region Public methods

    /// <summary>Non-static factory method to parse a serialised object.</summary>
    public object FromXml(XmlElement element) => new IndexSet(element);


    /// <summary>Creates an XML representation of a selection object.</summary>
    public XmlElement ToXml(XmlDocument document)
    {
        XmlElement root = document.CreateElement(StringTable.epw(2070971097));
        XmlElement item;
        XmlAttribute attribute;
        foreach (var index in GetIndices())
        {
            item = document.CreateElement(StringTable.epw(2070971081));
            attribute = document.CreateAttribute(StringTable.epw(2071033577));
            attribute.InnerText = index.ToString();
            item.Attributes!.Append(attribute);

            root.AppendChild(item);
        }
        return root;
    }

    #endregion
}
