/*
 * Shows an XML byte buffer in three linked views: a tree of elements, an attribute grid with a box
 * for the selected element's text, and an editable raw-text box. OnBytesLoaded parses the bytes
 * into an XmlDocument, and each tree node carries its live XmlElement in Tag. Edits from the grid,
 * the content box or the toolbar change that document in place, then SyncTreeToRaw rewrites the
 * raw text. Edits typed in the raw text are reparsed and rebuild the tree. The suppressSync flag
 * keeps each programmatic write from re-entering the opposite handler, and documentModified
 * decides whether saving returns the original bytes or re-encoded raw text.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Drawing;

using Resource_Cracker.Services;

/// <summary>Structured XML editor: a tree of elements and attributes, plus a text view of the current element's content.</summary>
public sealed class XmlEditor : BinaryDocumentView
{
    private readonly TreeView treeElements = new TreeView();
    private readonly DataGridView gridAttributes = new DataGridView();
    private readonly TextBox txtContent = new TextBox();
    private readonly TextBox txtRaw = new TextBox();
    private readonly Label lblError = new Label();
    /// <summary>
    /// Find/replace options shared by the find dialogs of all four views, so search settings
    /// persist between searches.
    /// </summary>
    private readonly FormatOptions findReplaceState = new FormatOptions();

    /// <summary>
    /// The document edited through the tree and grid; replaced as a whole whenever the raw text
    /// parses successfully.
    /// </summary>
    private XmlDocument currentDocument;
    /// <summary>
    /// Bytes as loaded, kept so an unedited document is returned unchanged and so EncodeAsLoaded
    /// can read its encoding and terminator.
    /// </summary>
    private byte[] sourceBytes;
    private bool documentModified;
    /// <summary>
    /// True while the code itself writes to a view, making RefreshSelection and the change handlers
    /// return early instead of echoing the change back.
    /// </summary>
    private bool suppressSync;
    /// <summary>
    /// True only when the last successful parse produced a root element.
    /// </summary>
    private bool documentParsed;

    /// <summary>
    /// Builds the layout: the tree on the left of a split, the attribute grid above a 72-pixel
    /// content box on the right, a 160-pixel raw box along the bottom, and a hidden error label.
    /// </summary>
    public XmlEditor()
    {
        treeElements.Dock = DockStyle.Fill;
        treeElements.HideSelection = false;
        treeElements.AfterSelect += treeElements_AfterSelect;

        WindowRedraw.EnableControlFlag(gridAttributes);
        gridAttributes.Dock = DockStyle.Fill;
        gridAttributes.AllowUserToAddRows = false;
        gridAttributes.AllowUserToDeleteRows = false;
        gridAttributes.RowHeadersVisible = false;
        gridAttributes.BackgroundColor = ThemeManager.GetBackgroundColor();
        gridAttributes.BorderStyle = BorderStyle.None;
        gridAttributes.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        gridAttributes.RowTemplate.Height = 22;
        gridAttributes.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = LocalizedStrings.EditorXmlAttributeName(), FillWeight = 40 });
        gridAttributes.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = LocalizedStrings.CommonValue(), FillWeight = 60 });
        gridAttributes.CellValueChanged += gridAttributes_CellValueChanged;
        gridAttributes.CurrentCellDirtyStateChanged += gridAttributes_CurrentCellDirtyStateChanged;

        txtContent.Dock = DockStyle.Fill;
        txtContent.Multiline = true;
        txtContent.ScrollBars = ScrollBars.Vertical;
        txtContent.Font = new Font(@"Consolas", 9.75f);
        txtContent.TextChanged += txtContent_TextChanged;

        txtRaw.Dock = DockStyle.Fill;
        txtRaw.Multiline = true;
        txtRaw.ScrollBars = ScrollBars.Both;
        txtRaw.AcceptsReturn = true;
        txtRaw.Font = new Font(@"Consolas", 9.75f);
        txtRaw.TextChanged += txtRaw_TextChanged;

        SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
        split.Panel1.Controls.Add(treeElements);

        Panel panelRight = new Panel { Dock = DockStyle.Fill };
        Panel panelBottom = new Panel { Dock = DockStyle.Bottom, Height = 72 };
        Label lblContent = new Label { Text = LocalizedStrings.EditorXmlContent(), Dock = DockStyle.Top, Height = 18 };
        panelBottom.Controls.Add(txtContent);
        panelBottom.Controls.Add(lblContent);
        panelRight.Controls.Add(gridAttributes);
        panelRight.Controls.Add(panelBottom);

        split.Panel2.Controls.Add(panelRight);

        Panel panelRawHost = new Panel { Dock = DockStyle.Bottom, Height = 160 };
        Label lblRaw = new Label { Text = LocalizedStrings.EditorXmlRaw(), Dock = DockStyle.Top, Height = 18 };
        panelRawHost.Controls.Add(txtRaw);
        panelRawHost.Controls.Add(lblRaw);

        lblError.Dock = DockStyle.Top;
        lblError.AutoSize = true;
        lblError.Visible = false;
        lblError.ForeColor = Color.DarkRed;
        lblError.Padding = new Padding(6);

        // Docked controls added later are laid out first, so the error label claims the top edge
        // and the raw panel the bottom before the split fills what is left.
        Controls.Add(split);
        Controls.Add(panelRawHost);
        Controls.Add(lblError);
    }

    /// <summary>
    /// Adds four toolbar buttons, whose handlers are at the end of the class, plus the shared
    /// word-wrap button.
    /// </summary>
    public override void Save(ToolStripBar menu)
    {
        menu.AddButton(LocalizedStrings.EditorXmlAddElement(), IconCache.GetAddIcon(), mnuAddElement_Click, LocalizedStrings.EditorXmlAddElementToolTip());
        menu.AddButton(LocalizedStrings.EditorXmlAddAttribute(), IconCache.GetAddIcon(), mnuAddAttribute_Click, LocalizedStrings.EditorXmlAddAttributeToolTip());
        menu.AddButton(LocalizedStrings.EditorXmlRemove(), IconCache.GetDeleteIcon(), mnuRemove_Click, LocalizedStrings.EditorXmlRemoveToolTip());
        menu.AddButton(LocalizedStrings.EditorXmlFindReplace(), IconCache.GetWarningIcon(), mnuFindReplace_Click, LocalizedStrings.EditorXmlFindReplaceToolTip());
        CreateWordWrapButton(menu);
    }

    public override void OnWordWrapChanged(bool enabled)
    {
        txtRaw.WordWrap = enabled;
        txtContent.WordWrap = enabled;
        // The horizontal scroll bar is only needed on the raw box when lines do not wrap.
        txtRaw.ScrollBars = enabled ? ScrollBars.Vertical : ScrollBars.Both;
    }

    public override bool ProcessHostKey(Control sender, IWin32Window owner, bool modeReplace)
    {
        // Routes a find or replace request to whichever view contains the sender, checking the raw
        // box first, then the content box, grid and tree; returns false when none does.
        TextBox box = TextFinder.IsControlWithin(txtRaw, sender) ? txtRaw : TextFinder.IsControlWithin(txtContent, sender) ? txtContent : null;
        if (box != null)
        {
            TextFinder.FindInTextBox(owner, box, findReplaceState, modeReplace);
            return true;
        }
        if (TextFinder.IsControlWithin(gridAttributes, sender))
        {
            TextFinder.FindInGrid(owner, gridAttributes, findReplaceState, modeReplace);
            return true;
        }
        if (TextFinder.IsControlWithin(treeElements, sender))
        {
            TextFinder.FindInTree(owner, treeElements, findReplaceState, modeReplace);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Applies the editor font from settings to both text boxes; the tree and grid keep their own
    /// fonts.
    /// </summary>
    public override void NotifyWordWrapChanged()
    {
        Font font = AppSettings.Current.EditorFont;
        txtRaw.Font = font;
        txtContent.Font = font;
    }

    protected override void OnBytesLoaded(byte[] bytes)
    {
        // A null buffer is treated as empty, so later length checks never see null.
        sourceBytes = bytes ?? new byte[0];
        documentModified = false;
        documentParsed = false;
        currentDocument = new XmlDocument();
        // Preserved whitespace lets OuterXml reproduce the original layout, and a null resolver
        // stops external resources from being fetched while parsing.
        currentDocument.PreserveWhitespace = true;
        currentDocument.XmlResolver = null;
        try
        {
            currentDocument.LoadXml(XmlChecker.DecodeText(sourceBytes));
            // A document that loads but has no root element still counts as unparsed.
            documentParsed = currentDocument.DocumentElement != null;
        }
        catch (XmlException exception)
        {
            lblError.Text = exception.Message;
            lblError.Visible = true;
        }

        treeElements.Nodes.Clear();
        gridAttributes.Rows.Clear();
        // On failure the raw text is still shown so it can be corrected by hand; the tree and grid
        // stay empty and the error label stays visible.
        if (!documentParsed)
        {
            txtRaw.Text = XmlChecker.DecodeText(sourceBytes);
            return;
        }

        lblError.Visible = false;
        treeElements.Nodes.Add(BuildNode(currentDocument.DocumentElement));
        treeElements.ExpandAll();

        // Suppressed so filling the raw box neither marks the document modified nor triggers a
        // reparse.
        suppressSync = true;
        txtRaw.Text = XmlChecker.DecodeText(sourceBytes);
        suppressSync = false;

        if (treeElements.Nodes.Count > 0)
        {
            // Selecting the root fires AfterSelect, which fills the grid and content box.
            treeElements.SelectedNode = treeElements.Nodes[0];
        }

        OnWordWrapChanged(AppSettings.Current.WordWrap);
    }

    protected override byte[] ReadOriginalBytes()
    {
        // Without edits the loaded bytes round-trip exactly; after a tree edit the raw box holds
        // currentDocument.OuterXml, so that is what gets encoded.
        if (!documentModified)
        {
            return sourceBytes ?? new byte[0];
        }
        return EncodeAsLoaded(txtRaw.Text ?? string.Empty);
    }

    protected override void OnContentUpdated()
    {
        // The raw box is tinted with the changed color when its text differs from the decoded data
        // of the current entry; a missing entry or data compares against an empty string.
        string source = (GetCurrentEntry() == null || GetCurrentEntry().GetData() == null) ? string.Empty : XmlChecker.DecodeText(GetCurrentEntry().GetData());
        txtRaw.BackColor = txtRaw.Text == source ? ThemeManager.GetBackgroundColor() : ColorPalette.GetChangedColor();
    }

    /// <summary>
    /// Recurses through element children only; text, comments and other node kinds get no tree
    /// node. Tag links each node to its live element, so tree-driven edits act on the document
    /// directly.
    /// </summary>
    private TreeNode BuildNode(XmlElement element)
    {
        TreeNode node = new TreeNode(NodeCaption(element));
        node.Tag = element;
        foreach (object child in element.ChildNodes)
        {
            XmlElement childElement = child as XmlElement;
            if (childElement != null)
            {
                node.Nodes.Add(BuildNode(childElement));
            }
        }
        return node;
    }

    /// <summary>
    /// Builds the tree caption from the local name, appending a space, a parenthesis and the value
    /// of the name attribute, or of text when name is absent.
    /// </summary>
    private static string NodeCaption(XmlElement element)
    {
        string caption = element.LocalName;
        if (element.HasAttribute(@"name"))
        {
            caption += @" (" + element.GetAttribute(@"name");
        }
        else if (element.HasAttribute(@"text"))
        {
            caption += @" (" + element.GetAttribute(@"text");
        }
        return caption;
    }

    /// <summary>
    /// Fills the grid and the content box from the selected element; skipped while busy or while a
    /// sync is running.
    /// </summary>
    private void RefreshSelection()
    {
        if (IsBusy() || suppressSync)
        {
            return;
        }

        XmlElement element = treeElements.SelectedNode == null ? null : treeElements.SelectedNode.Tag as XmlElement;
        suppressSync = true;
        gridAttributes.Rows.Clear();
        if (element != null)
        {
            foreach (XmlAttribute attribute in element.Attributes)
            {
                // Namespace declarations, both the default xmlns and prefixed xmlns:*, are never
                // listed, so they cannot be edited or removed here.
                if (attribute.Prefix == @"xmlns" || attribute.Name == @"xmlns")
                {
                    continue;
                }
                int index = gridAttributes.Rows.Add(attribute.Name, attribute.Value);
                // The row keeps its XmlAttribute, so later edits and removals find it even after
                // the name cell changes.
                gridAttributes.Rows[index].Tag = attribute;
            }
            txtContent.Text = ElementContent(element);
        }
        else
        {
            txtContent.Text = string.Empty;
        }
        // With no element selected, both views are disabled.
        txtContent.Enabled = element != null;
        gridAttributes.Enabled = element != null;
        suppressSync = false;
    }

    /// <summary>
    /// Concatenates only the element's direct text and CDATA children in order; text inside nested
    /// elements is left out, so &lt;a&gt;x&lt;b&gt;y&lt;/b&gt;z&lt;/a&gt; gives "xz".
    /// </summary>
    private static string ElementContent(XmlElement element)
    {
        System.Text.StringBuilder content = new System.Text.StringBuilder();
        foreach (XmlNode child in element.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
            {
                content.Append(child.Value);
            }
        }
        return content.ToString();
    }

    private void gridAttributes_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
        // Header cells report a row index of -1 and are ignored.
        if (IsBusy() || suppressSync || e.RowIndex < 0)
        {
            return;
        }

        XmlElement element = treeElements.SelectedNode == null ? null : treeElements.SelectedNode.Tag as XmlElement;
        if (element == null)
        {
            return;
        }

        DataGridViewRow row = gridAttributes.Rows[e.RowIndex];
        // Empty cells read as empty strings.
        string name = Convert.ToString(row.Cells[0].Value) ?? string.Empty;
        string value = Convert.ToString(row.Cells[1].Value) ?? string.Empty;

        XmlAttribute attribute = row.Tag as XmlAttribute;
        // A missing Tag or a changed name is handled as add-then-remove; clearing the name deletes
        // the attribute.
        if (attribute == null || attribute.Name != name)
        {
            if (name.Length > 0)
            {
                try
                {
                    // An invalid name raises XmlException and leaves the document unchanged.
                    // SetAttribute overwrites an existing name: renaming row a (value "1") to an
                    // existing b sets b to "1", then removes a.
                    element.SetAttribute(name, value);
                }
                catch (XmlException)
                {
                    return;
                }
            }
            if (attribute != null)
            {
                element.Attributes.Remove(attribute);
            }
            if (name.Length > 0)
            {
                // The Tag is pointed at the new attribute so further edits in this row follow the
                // renamed one.
                row.Tag = element.Attributes.GetNamedItem(name);
            }
        }
        else
        {
            attribute.Value = value;
        }

        // The caption is rebuilt because the name or text attribute may have changed.
        treeElements.SelectedNode.Text = NodeCaption(element);
        SyncTreeToRaw();
    }

    private void txtContent_TextChanged(object sender, EventArgs e)
    {
        if (IsBusy() || suppressSync)
        {
            return;
        }

        XmlElement element = treeElements.SelectedNode == null ? null : treeElements.SelectedNode.Tag as XmlElement;
        if (element == null)
        {
            return;
        }

        XmlNode next = null;
        // Walks backwards so removals do not shift unvisited indexes. next ends as the sibling
        // after the first text child, or null, making InsertBefore append. For <a>x<b/>y</a>, y is
        // removed with next null, then x with next <b/>, and the new text lands before <b/>.
        for (int index = element.ChildNodes.Count - 1; index >= 0; index--)
        {
            XmlNode child = element.ChildNodes[index];
            // The text and CDATA children that the box shows are replaced by one text node where
            // the first of them stood; a CDATA section therefore becomes escaped text.
            if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
            {
                next = child.NextSibling;
                element.RemoveChild(child);
            }
        }
        // Empty text leaves the element with no text child at all.
        if (txtContent.Text.Length > 0)
        {
            element.InsertBefore(currentDocument.CreateTextNode(txtContent.Text), next);
        }

        SyncTreeToRaw();
    }

    private void txtRaw_TextChanged(object sender, EventArgs e)
    {
        if (IsBusy() || suppressSync)
        {
            return;
        }
        // Any typed change marks the document modified; the new text is parsed into a separate
        // document that replaces the current one only on success.
        documentModified = true;

        XmlDocument parsed = new XmlDocument();
        parsed.PreserveWhitespace = true;
        parsed.XmlResolver = null;
        try
        {
            parsed.LoadXml(txtRaw.Text);
        }
        catch (XmlException exception)
        {
            // On a parse error the previous document and tree stay as they were, but PushEdit
            // still runs and saving will encode the raw text.
            lblError.Text = exception.Message;
            lblError.Visible = true;
            PushEdit();
            return;
        }

        lblError.Visible = false;
        currentDocument = parsed;
        documentParsed = currentDocument.DocumentElement != null;
        // Suppressed so selecting the root during the rebuild does not refresh the grid half-way;
        // RefreshSelection runs once after the flag clears.
        suppressSync = true;
        treeElements.Nodes.Clear();
        if (currentDocument.DocumentElement != null)
        {
            treeElements.Nodes.Add(BuildNode(currentDocument.DocumentElement));
            treeElements.ExpandAll();
            treeElements.SelectedNode = treeElements.Nodes[0];
        }
        suppressSync = false;
        RefreshSelection();
        PushEdit();
    }

    /// <summary>
    /// Serializes the whole document into the raw box without triggering a reparse; that text is
    /// what ReadOriginalBytes encodes.
    /// </summary>
    private void SyncTreeToRaw()
    {
        suppressSync = true;
        txtRaw.Text = currentDocument.DocumentElement == null ? string.Empty : currentDocument.OuterXml;
        suppressSync = false;
        documentModified = true;
        PushEdit();
    }

    /// <summary>
    /// Prompts for a name and appends a new empty element as the last child of the selected one.
    /// </summary>
    private void AddElement()
    {
        XmlElement element = treeElements.SelectedNode == null ? null : treeElements.SelectedNode.Tag as XmlElement;
        if (element == null || currentDocument == null)
        {
            return;
        }

        string name = InputPrompt.Show(FindForm(), LocalizedStrings.TextElementNewTitle(), LocalizedStrings.EditorXmlElementNameLabel(), LocalizedStrings.TextElementNewDefault(), null);
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        XmlElement child;
        try
        {
            // The name is trimmed; a name that raises XmlException is reported in a message box
            // instead.
            child = currentDocument.CreateElement(name.Trim());
        }
        catch (XmlException)
        {
            MessageBox.Show(FindForm(), LocalizedStrings.EditorXmlInvalidName(), LocalizedStrings.TextElementNewTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return;
        }

        element.AppendChild(child);
        TreeNode node = BuildNode(child);
        treeElements.SelectedNode.Nodes.Add(node);
        treeElements.SelectedNode.Expand();
        // Selecting the new node fires AfterSelect, which refreshes the grid and content box for
        // it.
        treeElements.SelectedNode = node;
        SyncTreeToRaw();
    }

    /// <summary>
    /// Adds an attribute with an empty value; an existing attribute of the same name is reset to
    /// empty, since SetAttribute overwrites.
    /// </summary>
    private void AddAttribute()
    {
        XmlElement element = treeElements.SelectedNode == null ? null : treeElements.SelectedNode.Tag as XmlElement;
        if (element == null)
        {
            return;
        }

        string name = InputPrompt.Show(FindForm(), LocalizedStrings.EditorXmlAttributeNew(), LocalizedStrings.EditorXmlAttributeNameLabel(), string.Empty, null);
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        try
        {
            element.SetAttribute(name.Trim(), @"");
        }
        catch (XmlException)
        {
            MessageBox.Show(FindForm(), LocalizedStrings.EditorXmlInvalidName(), LocalizedStrings.EditorXmlAttributeNew(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return;
        }
        // The grid is refreshed so the new attribute gets a row with its Tag before the raw text
        // is rewritten.
        RefreshSelection();
        SyncTreeToRaw();
    }

    private void RemoveSelected()
    {
        // When the grid has focus and a current row, only that attribute is removed; otherwise the
        // selected element is.
        if (gridAttributes.Focused && gridAttributes.CurrentRow != null)
        {
            XmlElement element = treeElements.SelectedNode == null ? null : treeElements.SelectedNode.Tag as XmlElement;
            XmlAttribute attribute = gridAttributes.CurrentRow.Tag as XmlAttribute;
            if (element != null && attribute != null)
            {
                element.Attributes.Remove(attribute);
                gridAttributes.Rows.Remove(gridAttributes.CurrentRow);
                treeElements.SelectedNode.Text = NodeCaption(element);
                SyncTreeToRaw();
            }
            return;
        }

        TreeNode node = treeElements.SelectedNode;
        XmlElement target = node == null ? null : node.Tag as XmlElement;
        // The root element is never removed, so the document always keeps a root.
        if (target == null || target.ParentNode == null || object.ReferenceEquals(target, currentDocument.DocumentElement))
        {
            return;
        }

        // The element leaves both the document and the tree together with all its descendants.
        target.ParentNode.RemoveChild(target);
        node.Remove();
        SyncTreeToRaw();
    }

    /// <summary>
    /// Chooses the encoding from the loaded bytes: an FF FE prefix selects UTF-16 little-endian,
    /// anything else UTF-8. If the original ended with a zero byte, a terminator is appended, two
    /// bytes for UTF-16 and one otherwise; for example 10 encoded UTF-16 bytes become 12, the last
    /// two zero.
    /// </summary>
    private byte[] EncodeAsLoaded(string text)
    {
        bool unicode = sourceBytes.Length >= 2 && sourceBytes[0] == 0xFF && sourceBytes[1] == 0xFE;
        bool utf8Bom = sourceBytes.Length >= 3 && sourceBytes[0] == 0xEF && sourceBytes[1] == 0xBB && sourceBytes[2] == 0xBF;
        bool terminated = sourceBytes.Length > 0 && sourceBytes[sourceBytes.Length - 1] == 0;
        byte[] encoded = (unicode ? System.Text.Encoding.Unicode : new System.Text.UTF8Encoding(utf8Bom)).GetBytes(text);
        if (!terminated)
        {
            return encoded;
        }
        int terminatorLength = unicode ? 2 : 1;
        byte[] withTerminator = new byte[encoded.Length + terminatorLength];
        // The new array starts zero-filled, so copying the encoded bytes leaves the terminator
        // already in place.
        System.Buffer.BlockCopy(encoded, 0, withTerminator, 0, encoded.Length);
        return withTerminator;
    }

    private void treeElements_AfterSelect(object sender, TreeViewEventArgs e)
    {
        this.RefreshSelection();
    }

    private void gridAttributes_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
        // Commits as soon as the cell turns dirty, so CellValueChanged fires without waiting for
        // the cell to lose focus.
        if (gridAttributes.IsCurrentCellDirty)
        {
            gridAttributes.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }
    }

    private void mnuAddElement_Click(object sender, EventArgs e)
    {
        AddElement();
    }

    private void mnuAddAttribute_Click(object sender, EventArgs e)
    {
        AddAttribute();
    }

    private void mnuRemove_Click(object sender, EventArgs e)
    {
        RemoveSelected();
    }

    private void mnuFindReplace_Click(object sender, EventArgs e)
    {
        // The toolbar command always searches the raw box in find mode, whatever view has focus.
        TextFinder.FindInTextBox(FindForm(), txtRaw, findReplaceState, false);
    }
}
