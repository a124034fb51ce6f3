/*
 * A WinForms view that edits an XML configuration document three ways, with a validation issue
 * list underneath. The three tabs are a form of labelled fields, a tree of elements and comments
 * with a property grid, and a raw text editor. OnBytesLoaded decodes and parses the bytes into
 * xmlWork, and ResetEditorTree parses the entry's original data into xmlBase so that fields which
 * differ from it can be coloured. Edits from fields, the tree and the grid write straight into
 * xmlWork and then go through OnXmlEdited, which revalidates, recolours and pushes an edit. The
 * text tab is regenerated from xmlWork when it is shown and parsed back when the user leaves it or
 * bytes are read. The updating flag marks the times when the code itself rewrites the views.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

public sealed class XmlConfigEditor : BinaryDocumentView
{
  /// <summary>
  /// Alternative plain text box laid over documentHost; whether its text box is visible decides
  /// which of the two text controls is read, searched or parsed.
  /// </summary>
  private TextOverlay textOverlay;
  /// <summary>
  /// Working document that every view reads and writes; SyncTextBoxText replaces it wholesale when
  /// the text parses.
  /// </summary>
  private XmlConfigDocument xmlWork;
  /// <summary>
  /// Parsed copy of the entry's original data, or null when there is none or it fails to parse; it
  /// is only read, for comparisons.
  /// </summary>
  private XmlConfigDocument xmlBase;
  /// <summary>
  /// True while the code itself rewrites the views, so the text-change and tab-deselect handlers
  /// ignore the events this raises.
  /// </summary>
  private bool updating;
  /// <summary>
  /// Reentrancy guard, because resizing the group boxes inside toolsPanel can raise the panel's
  /// Resize again.
  /// </summary>
  private bool suppressResize;
  private TabControl tabControl1 = new TabControl();
  private Panel toolsPanel = new Panel();
  private TreeView treeView1 = new TreeView();
  private PropertyGrid propertyGrid1 = new PropertyGrid();
  private DocumentHost documentHost = new DocumentHost();
  private ListView listView1 = new ListView();
  private Label labelError = new Label();
  private List<ResourceEntry> issues = new List<ResourceEntry>();
  /// <summary>
  /// True means the text editor lags behind xmlWork and is regenerated the next time the text tab
  /// is shown. False means the text holds edits, or unparsable text, that are not in xmlWork yet.
  /// It starts true so that the first showing fills the editor.
  /// </summary>
  private bool textboxDirty = true;
  /// <summary>
  /// Filled by Decode in OnBytesLoaded and passed back to Encode in ReadOriginalBytes, so saving
  /// reuses the encoding that was detected when loading.
  /// </summary>
  private Encoding encoding = Encoding.UTF8;
  private FormatOptions findOptions = new FormatOptions();
  /// <summary>
  /// A single tooltip component for every generated field control; Dispose releases it.
  /// </summary>
  private readonly TooltipHelper sharedControlTip = new TooltipHelper();

  /// <summary>
  /// Builds the control tree: the tab control sits in the top half of a horizontal splitter and the
  /// issue list in the bottom half. Other methods hard-code tab indexes 0 (fields), 1 (tree) and 2
  /// (text), so the AddRange order below must not change.
  /// </summary>
  public XmlConfigEditor()
  {
    var toolsPage = new TabPage(LocalizedStrings.PropertiesTab()) { Padding = new Padding(4) };
    toolsPanel.Dock = DockStyle.Fill;
    toolsPanel.AutoScroll = true;
    toolsPanel.Resize += toolsPanel_Resize;
    toolsPage.Controls.Add(toolsPanel);

    // Fixing Panel2 keeps the property grid's width steady while the tree side absorbs any
    // resizing.
    var splitContainer1 = new SplitContainer
    {
      Dock = DockStyle.Fill,
      FixedPanel = FixedPanel.Panel2
    };

    treeView1.Dock = DockStyle.Fill;
    treeView1.HideSelection = false;
    treeView1.AfterSelect += treeView1_AfterSelect;
    treeView1.HandleCreated += schemaTreeView_HandleCreated;

    this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
    this.propertyGrid1.HelpVisible = true;
    this.propertyGrid1.ToolbarVisible = false;

    splitContainer1.Panel1.Controls.Add(treeView1);
    splitContainer1.Panel2.Controls.Add(this.propertyGrid1);

    var schemaPage = new TabPage(LocalizedStrings.XmlSchemaTab());
    schemaPage.Controls.Add(splitContainer1);
    schemaPage.Controls.Add(CreateTreeToolStrip());

    this.documentHost.Dock = DockStyle.Fill;
    this.documentHost.SetWordWrap(false);
    this.documentHost.SetToolbarVisible(false);
    // The syntax highlighting is chosen by the same string-table entry that also titles the text
    // tab.
    this.documentHost.GetDocument().SetSyntax(ExtensionRegistry.GetInstance().FindByName(StringTable.Get(2071063566)));
    this.documentHost.GetDocument().AddTextChangedHandler(new EventHandler<SelectionEventArgs>(TextBox1_TextChanged));

    this.labelError.Dock = System.Windows.Forms.DockStyle.Top;
    this.labelError.Height = 36;
    this.labelError.Visible = false;
    this.labelError.ForeColor = System.Drawing.Color.DarkRed;
    this.labelError.Padding = new Padding(4);

    var textPage = new TabPage(StringTable.Get(2071063566));
    textPage.Controls.Add(this.documentHost);
    // The overlay wraps documentHost, and its text box is placed on the same page so that either
    // control can be shown there.
    this.textOverlay = new TextOverlay(documentHost, false);
    textPage.Controls.Add(this.textOverlay.GetTextBox());
    textPage.Controls.Add(this.labelError);

    this.tabControl1.Dock = DockStyle.Fill;
    this.tabControl1.Padding = new Point(10, 7);
    this.tabControl1.TabPages.AddRange(new TabPage[] { toolsPage, schemaPage, textPage });
    this.tabControl1.Deselecting += tabControl1_Deselecting;
    this.tabControl1.SelectedIndexChanged += tabControl1_SelectedIndexChanged;

    this.listView1.Dock = DockStyle.Fill;
    this.listView1.View = View.Details;
    this.listView1.FullRowSelect = true;
    this.listView1.GridLines = false;
    // Columns are filled by UpdateListView in this order: level, index (a line number, left blank
    // when it is not positive), message.
    this.listView1.Columns.Add(LocalizedStrings.LevelColumn(), 80);
    this.listView1.Columns.Add(StringTable.Get(2071063393), 50);
    this.listView1.Columns.Add(LocalizedStrings.MessageColumn(), 640);
    this.listView1.DoubleClick += listView1_DoubleClick;
    WindowRedraw.EnableControlFlag(listView1);

    var mainSplitter = new SplitContainer
    {
      Dock = DockStyle.Fill,
      Orientation = Orientation.Horizontal,
      FixedPanel = FixedPanel.Panel2
    };
    mainSplitter.Panel1.Controls.Add(tabControl1);
    mainSplitter.Panel2.Controls.Add(listView1);

    Controls.Add(mainSplitter);

    // Waits for the handle so the real height is known; for example, a height of 700 gives the
    // tabs 500 pixels and the issue list 200.
    HandleCreated += (_, _) =>
    {
      // set split distance once we get actual size from parent
      mainSplitter.SplitterDistance = 5 * mainSplitter.Height / 7;
    };
  }

  /// <summary>
  /// Adds a Find button wired to find_Click to the supplied toolbar, followed by the word-wrap
  /// toggle.
  /// </summary>
  public override void Save(ToolStripBar toolBar)
  {
    toolBar.AddButton(
      LocalizedStrings.FindText(),
      IconCache.GetWarningIcon(),
      new EventHandler(find_Click),
      LocalizedStrings.FindTextToolTip()
    );

    CreateWordWrapButton(toolBar);
  }

  public override void OnWordWrapChanged(bool value)
  {
    // Keeps the toolbar toggle in step with value; SuppressWordWrap is raised only for the
    // duration of the assignment and cleared right after it.
    if (WordWrapButton != null && WordWrapButton.Checked != value)
    {
      SuppressWordWrap = true;
      WordWrapButton.Checked = value;
      SuppressWordWrap = false;
    }

    if (textOverlay != null)
    {
      // Word wrap is served by switching between the overlay text box and the editor, not by
      // changing wrap on documentHost.
      textOverlay.ShowEditor(value, true);
    }

    EnableEditing();
  }

  /// <summary>
  /// Routes the find key to whichever searchable control has focus, first switching to the tab that
  /// contains it. The checks run in order: overlay text box, code editor, tree, then any other text
  /// box inside this view (field editors on tab 0, grid edit boxes on tab 1). It returns false when
  /// focus lies elsewhere, leaving the key to the host.
  /// </summary>
  public override bool ProcessHostKey(Control controlWithFocus, IWin32Window findForm, bool ctrlF)
  {
    if (textOverlay != null && textOverlay.IsTextBoxVisible() && TextFinder.IsControlWithin(textOverlay.GetTextBox(), controlWithFocus))
    {
      tabControl1.SelectedIndex = 2;
      TextFinder.FindInTextBox(findForm, textOverlay.GetTextBox(), findOptions, ctrlF);
      return true;
    }

    if (TextFinder.IsControlWithin(documentHost, controlWithFocus))
    {
      tabControl1.SelectedIndex = 2;
      TextFinder.FindInEditor(findForm, documentHost, findOptions, ctrlF);
      return true;
    }

    if (TextFinder.IsControlWithin(treeView1, controlWithFocus))
    {
      tabControl1.SelectedIndex = 1;
      TextFinder.FindInTree(findForm, treeView1, findOptions, ctrlF);
      return true;
    }

    if (controlWithFocus is TextBoxBase tb && TextFinder.IsControlWithin(this, tb))
    {
      // select parent page
      if (TextFinder.IsControlWithin(toolsPanel, tb))
      {
        tabControl1.SelectedIndex = 0;
      }
      else if (TextFinder.IsControlWithin(propertyGrid1, tb))
      {
        tabControl1.SelectedIndex = 1;
      }

      TextFinder.FindInTextBox(findForm, tb, findOptions, ctrlF);
      return true;
    }

    return false;
  }

  /// <summary>
  /// A malformed file fails before xmlWork is touched. After a successful parse the baseline is
  /// reloaded first, so the field colouring computed later compares against the current entry.
  /// </summary>
  protected override void OnBytesLoaded(byte[] data)
  {
    string message;
    XmlConfigDocument parsed;
    // A parse failure throws, and neither the views nor the document change.
    if (!XmlConfigDocument.TryParse(ResourceTypeResolver.Decode(data, out encoding), out parsed, out message))
    {
      throw new FormatException(message);
    }
    xmlWork = parsed;

    ResetEditorTree();
    // Assigning field text and editor text raises change events; updating stops
    // TextBox1_TextChanged from treating them as user edits.
    this.updating = true;
    try
    {
      BuildToolsPanel();
      PopulateTreeView(null);
      this.textboxDirty = true;
      documentHost.GetDocument().SetText(this.xmlWork.ToXmlString());
      // Clearing the undo stack means the loaded text cannot be undone back to a previous file.
      documentHost.GetDocument().GetUndoStack().Clear();
      EnableEditing();
      labelError.Visible = false;
    }
    finally
    {
      this.updating = false;
    }

    UpdateListView();
  }

  protected override byte[] ReadOriginalBytes()
  {
    // On the text tab with pending edits, the text is parsed back first so that the returned bytes
    // include it. With showMessage set, malformed text throws FormatException instead of returning
    // the older xmlWork.
    if (tabControl1.SelectedIndex == 2 && !this.textboxDirty)
    {
      // update the current data first
      SyncTextBoxText(true);
    }

    return ResourceTypeResolver.Encode(this.xmlWork.ToXmlString(), this.encoding);
  }

  protected override void OnLoadBytes()
  {
    this.ResetEditorTree();
  }

  /// <summary>
  /// Recolours every field whose value differs from the baseline. Only children carrying a string
  /// Tag (the editors and check boxes, not the labels) are compared. For example, a baseline title
  /// "A" and a working title "B" get the changed colour. With no baseline, CheckOtherLanguage
  /// yields empty, so every non-empty field is coloured.
  /// </summary>
  protected override void OnContentUpdated()
  {
    foreach (Control group in toolsPanel.Controls)
    {
      foreach (Control ctl in group.Controls)
      {
        if (ctl.Tag is string name)
        {
          bool isDifferent = CheckOtherLanguage(name) != GetControlText(name);
          ctl.BackColor = isDifferent ? ColorPalette.GetChangedColor() : ThemeManager.GetBackgroundColor();
        }
      }
    }

    this.propertyGrid1.Refresh();
  }

  /// <summary>
  /// Rebuilds xmlBase from the current entry's original bytes; the decoded encoding is discarded
  /// here, and any failure simply leaves the baseline null.
  /// </summary>
  private void ResetEditorTree()
  {
    this.xmlBase = null;

    if (GetCurrentEntry() != null && GetCurrentEntry().GetOriginalData() != null &&
        XmlConfigDocument.TryParse(ResourceTypeResolver.Decode(GetCurrentEntry().GetOriginalData(), out Encoding _), out var xmlInfo, out string _))
    {
      this.xmlBase = xmlInfo;
    }
  }

  /// <summary>
  /// Regenerates all field groups. Each new group is stacked below the lowest existing control, and
  /// each Add call grows the current group, so a group must be completely filled before the next
  /// one is created. Each control's Tag holds the key that GetControlText and SetControlText
  /// dispatch on.
  /// </summary>
  private void BuildToolsPanel()
  {
    toolsPanel.Controls.Clear();

    GroupBox settingsGroup = CreateElementFieldGroup(LocalizedStrings.SettingsGroup());
    AddTextEditor(settingsGroup, LocalizedStrings.SettingLabel1(), StringTable.Get(2071065748),
      new[] { StringTable.Get(2071062586) }, LocalizedStrings.SettingTip1());
    AddTextEditor(settingsGroup, LocalizedStrings.SettingLabel2(), StringTable.Get(2071065728), null,
      LocalizedStrings.SettingTip2());
    AddTextEditor(settingsGroup, LocalizedStrings.SettingLabel3(), StringTable.Get(2071065788), null,
      LocalizedStrings.SettingTip3());
    AddTextEditor(settingsGroup, LocalizedStrings.SettingLabel4(), StringTable.Get(2071065771),
      new[]
      {
        StringTable.Get(2071037120), StringTable.Get(2071065840), StringTable.Get(2071065850),
        StringTable.Get(2071065838)
      }, LocalizedStrings.SettingTip4());
    AddTextEditor(settingsGroup, LocalizedStrings.SettingLabel5(), StringTable.Get(2071065618), null,
      LocalizedStrings.SettingTip5());
    AddTextEditor(settingsGroup, LocalizedStrings.SettingLabel6(), StringTable.Get(2071065648), null,
      LocalizedStrings.SettingTip6());
    AddTextEditor(settingsGroup, LocalizedStrings.TitleLabel(), StringTable.Get(2071063343), null,
      LocalizedStrings.TitleTip());

    GroupBox primaryGroup = CreateElementFieldGroup(LocalizedStrings.PrimaryGroup());
    AddTextEditor(primaryGroup, LocalizedStrings.PrimaryNameLabel(), StringTable.Get(2071063286),
      new[] { StringTable.Get(2071065640), StringTable.Get(2071065688), StringTable.Get(2071063039) },
      LocalizedStrings.PrimaryNameTip());
    AddCheckBox(primaryGroup, LocalizedStrings.PrimaryAliasLabel(), StringTable.Get(2071063290),
      LocalizedStrings.PrimaryAliasTip());

    GroupBox namedItemsGroup = CreateElementFieldGroup(LocalizedStrings.NamedItemsGroup());
    // One check box per known pair, keyed by a shared prefix plus the pair's key and labelled with
    // its value.
    foreach (ItemLookup.NamePair flag in ItemLookup.Pairs)
    {
      AddCheckBox(namedItemsGroup, flag.GetValue(), StringTable.Get(2071065719) + flag.GetKey(),
        string.Format(LocalizedStrings.NamedItemTipFormat(), flag.GetValue()));
    }

    AddTextEditor(namedItemsGroup, LocalizedStrings.CaptionLabel(), StringTable.Get(2071063190), null,
      LocalizedStrings.CaptionTip());

    GroupBox entriesGroup = CreateElementFieldGroup(LocalizedStrings.EntriesGroup());
    AddCheckBox(entriesGroup, LocalizedStrings.EntriesLabel(), StringTable.Get(2071065721),
      LocalizedStrings.EntriesTip());
    // One text or combo editor per option, keyed by another prefix plus the option name, with the
    // option's aliases as suggestions.
    foreach (ItemLookup.OptionInfo field in ItemLookup.Options)
    {
      AddTextEditor(entriesGroup, field.GetName(), StringTable.Get(2071066006) + field.GetName(),
        field.GetAliases(), GetHelpTextForAttribute(field.GetName()));
    }

    toolsPanel.Controls.Add(entriesGroup);
    toolsPanel.AutoScrollMinSize = new Size(0, entriesGroup.Bottom + 8);
    UpdateToolstripItems();
  }

  /// <summary>
  /// Falls back to 640 when the panel has not been laid out yet (client width of 120 or less);
  /// otherwise leaves an 8-pixel margin.
  /// </summary>
  private int GetToolsWidth()
  {
    int w = toolsPanel.ClientSize.Width;
    if (w <= 120)
    {
      return 640;
    }

    return w - 8;
  }

  /// <summary>
  /// Despite the name, this yields the editor width: the client width minus the 166-pixel label
  /// column and a 12-pixel margin, never less than 16. For example, 500 gives 322. The outer Width
  /// is used while the client area is 40 or narrower.
  /// </summary>
  private static int GetRightAlignedControlX(GroupBox box)
  {
    // compute a width for textboxes/comboboxes so they remain right-aligned
    int right = (box.ClientSize.Width > 40 ? box.ClientSize.Width : box.Width) - 166 - 12;
    return right <= 16 ? 16 : right;
  }

  private void UpdateToolstripItems()
  {
    // A panel narrower than 80 is treated as not laid out yet, and the call is skipped.
    if (suppressResize || toolsPanel.ClientSize.Width < 80)
    {
      return;
    }

    suppressResize = true;
    try
    {
      int width = toolsPanel.ClientSize.Width - 8;
      foreach (var o in toolsPanel.Controls)
      {
        if (o is not GroupBox group)
        {
          continue;
        }

        group.Width = width;

        // reposition any child input controls to preserve right alignment
        int controlX = GetRightAlignedControlX(group);
        foreach (Control child in group.Controls)
        {
          // Only text and combo boxes are stretched; labels and check boxes keep their size.
          if (child is TextBox || child is ComboBox)
          {
            child.Width = controlX;
          }
        }
      }
    }
    finally
    {
      suppressResize = false;
    }
  }

  private GroupBox CreateElementFieldGroup(string header)
  {
    // Top is the lowest bottom edge among existing controls plus 8, which gives 8 on an empty
    // panel. Height starts at 28 to fit the header, and the Add methods grow it row by row.
    int top =
      toolsPanel.Controls.Cast<Control>().Select(ctl => ctl.Top + ctl.Height).DefaultIfEmpty(0).Max() + 8;
    var fields = new GroupBox
    {
      Text = header,
      Location = new System.Drawing.Point(4, top),
      Width = GetToolsWidth(),
      Anchor = AnchorStyles.Top | AnchorStyles.Left,
      Height = 28
    };
    toolsPanel.Controls.Add(fields);
    return fields;
  }

  /// <summary>
  /// The box is already in toolsPanel when this runs, so Max always has at least one control to
  /// read; the scroll area extends 12 pixels below the lowest control.
  /// </summary>
  private void UpdateGroupHeight(GroupBox box, int height)
  {
    box.Height += height;
    toolsPanel.AutoScrollMinSize =
      new System.Drawing.Size(0, toolsPanel.Controls.Cast<Control>().Max(ctl => ctl.Bottom) + 12);
  }

  /// <summary>
  /// Maps an option name to its hint text; null means the field gets no hint.
  /// </summary>
  private static string GetHelpTextForAttribute(string name)
  {
    if (name == StringTable.Get(2071062905))
    {
      return LocalizedStrings.ElementHint1();
    }

    if (name == StringTable.Get(2071062802))
    {
      return LocalizedStrings.ElementHint2();
    }

    if (name == StringTable.Get(2071065989))
    {
      return LocalizedStrings.ElementHint3();
    }

    if (name == StringTable.Get(2071066034))
    {
      return LocalizedStrings.ElementHint4();
    }

    if (name == StringTable.Get(2071062984))
    {
      return LocalizedStrings.ElementHint5();
    }

    if (name == StringTable.Get(2071063005))
    {
      return LocalizedStrings.ElementHint6();
    }

    if (name == StringTable.Get(2071066071))
    {
      return LocalizedStrings.ElementHint7();
    }

    if (name == StringTable.Get(2071066048))
    {
      return LocalizedStrings.ElementHint8();
    }

    if (name == StringTable.Get(2071066103))
    {
      return LocalizedStrings.ElementHint9();
    }

    if (name == StringTable.Get(2071065874))
    {
      return LocalizedStrings.ElementHint10();
    }

    if (name == StringTable.Get(2071062861))
    {
      return LocalizedStrings.ElementHint11();
    }

    if (name == StringTable.Get(2071065914))
    {
      return LocalizedStrings.ElementHint12();
    }

    return null;
  }

  private void AddTextEditor(GroupBox fields, string fieldLabel, string name, string[] multiValues, string tip)
  {
    // Rows start 6 pixels above the group's current height, which lines them up under the header.
    // Labels sit at x 10 and are 150 wide; editors sit at x 166.
    int top = fields.Height - 6;

    // field label
    var label = new Label
    {
      Text = fieldLabel, Location = new System.Drawing.Point(10, top + 3), Width = 150, AutoEllipsis = true
    };
    fields.Controls.Add(label);
    sharedControlTip.SetToolTip(label, tip);

    int controlX = GetRightAlignedControlX(fields);
    Control editor;
    // Without suggestions a plain text box is used. Otherwise an editable combo box is used, whose
    // leading empty item lets the user clear the value while free text is still accepted.
    if (multiValues == null)
    {
      var textBox = new TextBox
      {
        Location = new System.Drawing.Point(166, top),
        Width = controlX,
        Tag = name,
        Anchor = AnchorStyles.Top | AnchorStyles.Left
      };
      // The initial value is assigned before the TextChanged handler is attached, so building the
      // panel writes nothing back into xmlWork.
      textBox.Text = GetControlText(name);
      textBox.TextChanged += (sender, e) => SetControlText(name, textBox.Text);
      editor = textBox;
    }
    else
    {
      var comboBox = new ComboBox
      {
        Location = new System.Drawing.Point(166, top),
        Width = controlX,
        DropDownStyle = ComboBoxStyle.DropDown,
        Tag = name,
        Anchor = AnchorStyles.Top | AnchorStyles.Left
      };
      comboBox.Items.Add(string.Empty);
      comboBox.Items.AddRange(multiValues);
      comboBox.Text = GetControlText(name);
      comboBox.TextChanged += (sender, e) => SetControlText(name, comboBox.Text);
      editor = comboBox;
    }

    fields.Controls.Add(editor);
    sharedControlTip.SetToolTip(editor, tip);

    UpdateGroupHeight(fields, 26);
  }

  private void AddCheckBox(GroupBox fields, string checkLabel, string name, string tip)
  {
    int top = fields.Height - 6;

    var check = new CheckBox
    {
      Text = checkLabel, Location = new System.Drawing.Point(10, top), AutoSize = true, Tag = name
    };
    sharedControlTip.SetToolTip(check, tip);

    // The box is checked only when the stored value equals the "true" token; toggling writes one
    // of the two tokens, and CheckedChanged is attached after the initial state is set.
    check.Checked = GetControlText(name) == StringTable.Get(2071061074);
    check.CheckedChanged += (sender, e) =>
      SetControlText(name, check.Checked ? StringTable.Get(2071061074) : StringTable.Get(2071063421));
    fields.Controls.Add(check);

    UpdateGroupHeight(fields, 22);
  }

  /// <summary>
  /// Reads the value behind a field key. Prefixed keys drop a fixed number of leading characters
  /// (9, 3 or 8) to get the setting, item or element name. Boolean fields are converted to one of
  /// two tokens so that check boxes and baseline comparisons can test them. An unknown key, or a
  /// missing xmlWork, yields empty.
  /// </summary>
  private string GetControlText(string name)
  {
    if (xmlWork == null)
    {
      return string.Empty;
    }

    if (name.StartsWith(StringTable.Get(2071065951)))
    {
      return xmlWork.GetSetting(name.Substring(9));
    }

    if (name == StringTable.Get(2071063343))
    {
      return xmlWork.GetTitle();
    }

    if (name == StringTable.Get(2071063286))
    {
      return xmlWork.GetPrimaryName();
    }

    if (name == StringTable.Get(2071063290))
    {
      // Compared ignoring case, so a stored value that differs from the token only in case still
      // counts as set and is returned in the token's exact form.
      return string.Equals(xmlWork.GetPrimaryAlias(), StringTable.Get(2071061074), StringComparison.OrdinalIgnoreCase)
        ? StringTable.Get(2071061074)
        : StringTable.Get(2071063421);
    }

    if (name.StartsWith(StringTable.Get(2071065719)))
    {
      return xmlWork.HasNamedItem(name.Substring(3)) ? StringTable.Get(2071061074) : StringTable.Get(2071063421);
    }

    if (name == StringTable.Get(2071063190))
    {
      return xmlWork.GetCaption();
    }

    if (name == StringTable.Get(2071065721))
    {
      return xmlWork.HasEntries() ? StringTable.Get(2071061074) : StringTable.Get(2071063421);
    }

    if (name.StartsWith(StringTable.Get(2071066006)))
    {
      return xmlWork.GetElementText(name.Substring(8));
    }

    return string.Empty;
  }

  /// <summary>
  /// Reuses GetControlText's dispatch against the baseline by swapping xmlWork out temporarily and
  /// putting it back afterwards.
  /// </summary>
  private string CheckOtherLanguage(string name)
  {
    if (xmlBase == null)
    {
      return string.Empty;
    }

    var tmp = xmlWork;
    xmlWork = xmlBase;
    string result = GetControlText(name);
    xmlWork = tmp;
    return result;
  }

  /// <summary>
  /// Writes a field value back, the mirror of GetControlText. Every call, including one with an
  /// unknown key, ends in OnXmlEdited. Because the editors call this from TextChanged, validation
  /// and PushEdit run on each keystroke.
  /// </summary>
  private void SetControlText(string name, string value)
  {
    if (name.StartsWith(StringTable.Get(2071065951)))
    {
      xmlWork.SetSetting(name.Substring(9), value);
    }
    else if (name == StringTable.Get(2071063343))
    {
      xmlWork.SetTitle(value);
    }
    else if (name == StringTable.Get(2071063286))
    {
      xmlWork.SetPrimaryName(value);
    }
    else if (name == StringTable.Get(2071063290))
    {
      xmlWork.SetPrimaryAlias(value == StringTable.Get(2071061074)
        ? StringTable.Get(2071061074)
        : StringTable.Get(2071063421));
    }
    else if (name.StartsWith(StringTable.Get(2071065719)))
    {
      xmlWork.SetNamedItem(name.Substring(3), value == StringTable.Get(2071061074));
    }
    else if (name == StringTable.Get(2071063190))
    {
      xmlWork.SetCaption(value);
    }
    else if (name == StringTable.Get(2071065721))
    {
      xmlWork.SetEntriesEnabled(value == StringTable.Get(2071061074));
    }
    else if (name.StartsWith(StringTable.Get(2071066006)))
    {
      xmlWork.SetElementText(name.Substring(8), value == string.Empty ? string.Empty : value);
    }

    // mark text stale and update UI
    textboxDirty = true;
    OnXmlEdited();
  }

  private ToolStrip CreateTreeToolStrip()
  {
    // The collection initializer calls Items.Add(text, image, onClick) for each entry, creating
    // one button per action.
    return new ToolStrip
    {
      Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden,
      Items =
      {
        {
          LocalizedStrings.AddElement(), null,
          new EventHandler(AddElement_Click)
        },
        {
          LocalizedStrings.AddComment(), null,
          new EventHandler(AddComment_Click)
        },
        {
          LocalizedStrings.Remove(), null,
          new EventHandler(RemoveNode_Click)
        },
        {
          StringTable.Get(2071065935), null,
          new EventHandler(MoveUp_Click)
        },
        {
          StringTable.Get(2071065968), null,
          new EventHandler(MoveDown_Click)
        }
      }
    };
  }

  /// <summary>
  /// Rebuilds the whole tree from the root. The TreeNodes are recreated each time, so selection is
  /// restored by finding the node whose Tag is selectNode. Without a root the tree stays empty.
  /// </summary>
  private void PopulateTreeView(XNode selectNode)
  {
    this.treeView1.BeginUpdate();
    try
    {
      this.treeView1.Nodes.Clear();
      if (this.xmlWork.GetRoot() != null)
      {
        this.treeView1.Nodes.Add(CreateTreeNode(this.xmlWork.GetRoot()));
        this.treeView1.ExpandAll();
      }
    }
    finally
    {
      this.treeView1.EndUpdate();
    }

    if (selectNode != null)
    {
      SelectTreeNodeForXmlNode(selectNode);
    }
  }

  /// <summary>
  /// Recursively mirrors only element and comment children; text, CDATA and other node kinds get no
  /// tree node.
  /// </summary>
  private TreeNode CreateTreeNode(XNode node)
  {
    var treeNode = new TreeNode(TreeNodeLabel(node))
    {
      Tag = node,
    };

    if (node is XElement element)
    {
      foreach (var childNode in element.Nodes())
      {
        if (childNode is XText text && string.IsNullOrWhiteSpace(text.Value))
        {
          continue;
        }

        if (childNode is XElement or XComment)
        {
          treeNode.Nodes.Add(CreateTreeNode(childNode));
        }
      }
    }

    return treeNode;
  }

  /// <summary>
  /// Builds a label from the local name, up to three non-namespace attributes as name=value, and,
  /// for leaf elements only, the trimmed text cut to 40 characters plus a suffix. An element with
  /// five attributes shows only its first three.
  /// </summary>
  private static string TreeNodeLabel(XNode node)
  {
    if (node is XElement element)
    {
      string attrInfo = string.Join(StringTable.Get(2071040393),
        element.Attributes()
          .Where(a => !a.IsNamespaceDeclaration)
          .Take(3)
          .Select(a => a.Name.LocalName + "=" + a.Value)
      );
      string textInfo = element.HasElements ? string.Empty : element.Value.Trim();
      if (textInfo.Length > 40)
      {
        textInfo = textInfo.Substring(0, 40) + StringTable.Get(2071065979);
      }

      return element.Name.LocalName +
             (attrInfo.Length > 0 ? StringTable.Get(2071051556) + attrInfo : string.Empty) +
             (textInfo.Length > 0 ? StringTable.Get(2071051556) + textInfo : string.Empty);
    }

    if (node is XComment comment)
    {
      return StringTable.Get(2071065965) + comment.Value.Trim() + StringTable.Get(2071066256);
    }

    return node.ToString();
  }

  /// <summary>
  /// Comments and an empty selection clear the grid; an element is shown through a descriptor that
  /// is handed this editor.
  /// </summary>
  private void treeView1_AfterSelect()
  {
    var element = treeView1.SelectedNode?.Tag as XElement;
    this.propertyGrid1.SelectedObject = element == null ? null : new ElementTypeDescriptor(element, this);
  }

  /// <summary>
  /// A selected comment, or no selection, falls back to the root; a selected element is used as is.
  /// The result is null when the document has no root.
  /// </summary>
  private XElement GetContextElement()
  {
    XElement element;
    if (treeView1.SelectedNode != null && (element = treeView1.SelectedNode.Tag as XElement) == null)
    {
      element = xmlWork.GetRoot();
    }
    else
    {
      element = treeView1.SelectedNode != null ? (XElement)treeView1.SelectedNode.Tag : xmlWork.GetRoot();
    }

    return element;
  }

  private void AddElement_Click()
  {
    var element = GetContextElement();
    if (element == null)
    {
      return;
    }

    // Suggestions come from the lookup for the parent's name and namespace, with duplicates
    // removed. When there are none, two fixed names are offered instead. The first suggestion is
    // prefilled in the prompt.
    List<string> names =
      ItemLookup.FindGroups(element.Name.LocalName, element.Name.NamespaceName).Select(n => n.GetName()).Distinct().ToList();
    if (names.Count == 0)
    {
      names.Add(StringTable.Get(2071062616));
      names.Add(StringTable.Get(2071062595));
    }

    string resultElName = InputPrompt.Show(FindForm(), LocalizedStrings.AddElement(),
      string.Format(LocalizedStrings.AddElementMessage(), element.Name.LocalName),
      names[0], ValidateElementName);
    if (string.IsNullOrEmpty(resultElName))
    {
      return;
    } // cancelled

    // The name is trimmed before the element is created; the new element is then selected after
    // the rebuild.
    var created = xmlWork.AppendElementWithDefaults(element, resultElName.Trim());
    this.PopulateTreeView(created);
    OnXmlEdited();
  }

  /// <summary>
  /// Acts as the prompt's validator: it returns null for a valid XML name, otherwise the exception
  /// message to display. Null input is treated as empty and whitespace is trimmed first.
  /// </summary>
  private static string ValidateElementName(string name)
  {
    try
    {
      System.Xml.XmlConvert.VerifyName((name ?? string.Empty).Trim());
      return null;
    }
    catch (Exception ex)
    {
      return ex.Message;
    }
  }

  private void AddComment_Click()
  {
    var element = GetContextElement();
    string resultElName = InputPrompt.Show(FindForm(), LocalizedStrings.AddComment(),
      LocalizedStrings.AddCommentMessage(), string.Empty, null);
    // Only null means cancel, so an empty comment can still be added. The prompt is shown before
    // the null-element check.
    if (resultElName == null || element == null)
    {
      return;
    } // cancelled

    var created = xmlWork.AddComment(element, resultElName);
    this.PopulateTreeView(created);
    OnXmlEdited();
  }

  private void RemoveNode_Click(object sender, EventArgs e)
  {
    var node = treeView1.SelectedNode == null ? null : treeView1.SelectedNode.Tag as XNode;
    // The root cannot be removed. After removal the former parent is reselected.
    if (node == null || node == xmlWork.GetRoot())
    {
      return;
    }

    var parent = node.Parent;
    node.Remove();
    PopulateTreeView(parent);
    OnXmlEdited();
  }

  private void MoveSelectedNode(int step)
  {
    var node = treeView1.SelectedNode == null ? null : treeView1.SelectedNode.Tag as XNode;
    // MoveNode reports whether anything moved; when nothing moved, the tree is left as it is and
    // no edit is recorded.
    if (node != null && xmlWork.MoveNode(node, step))
    {
      PopulateTreeView(node);
      OnXmlEdited();
    }
  }

  private void SelectTreeNodeForXmlNode(XNode node)
  {
    var treeNode = SelectTreeNodeForXmlNodeImpl(treeView1.Nodes, node);
    if (treeNode != null)
    {
      treeView1.SelectedNode = treeNode;
      treeNode.EnsureVisible();
    }
  }

  /// <summary>
  /// Depth-first pre-order search; Tag is compared by reference, so only the very XNode instance
  /// matches.
  /// </summary>
  private static TreeNode SelectTreeNodeForXmlNodeImpl(TreeNodeCollection nodes, XNode xnode)
  {
    foreach (TreeNode node in nodes)
    {
      if (node.Tag == xnode)
      {
        return node;
      }

      var childNode = SelectTreeNodeForXmlNodeImpl(node.Nodes, xnode);
      if (childNode != null)
      {
        return childNode;
      }
    }

    return null;
  }

  /// <summary>
  /// Called with attribute edits for an element. Only the selected node's label is refreshed; other
  /// tree nodes are not relabelled here.
  /// </summary>
  internal void UpdateElement(XElement element, string name, string newValue)
  {
    xmlWork.SetAttributeValue(element, name, newValue);

    // update tree node label if the node exists
    if (treeView1.SelectedNode != null && treeView1.SelectedNode.Tag == element)
    {
      treeView1.SelectedNode.Text = TreeNodeLabel(element);
    }

    textboxDirty = true;
    OnXmlEdited();
  }

  /// <summary>
  /// Finds the baseline element at the same position path, not by name. It returns null when there
  /// is no baseline or no working root, empty when the path does not exist in the baseline, and
  /// otherwise the baseline attribute value.
  /// </summary>
  internal string ReadFromBaseline(XElement element, string attribute)
  {
    if (xmlBase != null && xmlWork.GetRoot() != null)
    {
      int[] indexPath = GetIndexPathFromRoot(element);
      var baseElement = GetElementFromRootAndIndexPath(xmlBase.GetRoot(), indexPath);
      if (baseElement != null)
      {
        return xmlBase.GetAttributeValue(baseElement, attribute);
      }

      return string.Empty;
    }

    return null;
  }

  /// <summary>
  /// Records the index among element siblings only, so comments do not shift positions. For
  /// example, the first child of the root's second child gives [1, 0], and the root itself gives an
  /// empty path.
  /// </summary>
  private static int[] GetIndexPathFromRoot(XElement element)
  {
    var indexPath = new List<int>();
    var current = element;
    while (current.Parent != null)
    {
      indexPath.Insert(0, current.Parent.Elements().ToList().IndexOf(current));
      current = current.Parent;
    }

    return indexPath.ToArray();
  }

  /// <summary>
  /// An empty path returns root itself; any index out of range returns null.
  /// </summary>
  private static XElement GetElementFromRootAndIndexPath(XElement root, int[] path)
  {
    var current = root;
    foreach (int t in path)
    {
      var elements = current.Elements().ToList();
      if (t < 0 || t >= elements.Count)
      {
        return null;
      }

      current = elements[t];
    }

    return current;
  }

  private void tabControl1_Deselecting(object sender, TabControlCancelEventArgs e)
  {
    // going away from Text page?
    if (updating || e.TabPageIndex != 2)
    {
      return;
    }

    // Leaving the text tab parses the text back. A parse failure cancels the tab switch and leaves
    // the error label showing.
    if (!SyncTextBoxText(false))
    {
      e.Cancel = true;
    }
  }

  private void RefreshEditorText()
  {
    // When false, the text holds user edits or a parse error, and it is kept rather than
    // overwritten.
    if (xmlWork == null || !textboxDirty)
    {
      return;
    }

    updating = true;
    try
    {
      int scrollPosition = this.documentHost.GetView().GetScroller().GetFirstVisibleLine();
      this.documentHost.GetDocument().SetText(xmlWork.ToXmlString());
      this.documentHost.GetDocument().GetUndoStack().Clear();
      // The first visible line is restored, clamped to the new line count, so that shorter
      // regenerated text still scrolls to a valid line.
      this.documentHost.GetView().GetScroller().ScrollTo(this.documentHost.GetDocument().GetLineStart(
        Math.Min(scrollPosition, this.documentHost.GetDocument().GetLineCount())));
      EnableEditing();
    }
    finally
    {
      updating = false;
    }
  }

  private void EnableEditing()
  {
    documentHost.SetReadOnly(false);
    if (textOverlay != null)
    {
      textOverlay.GetTextBox().ReadOnly = false;
    }
  }

  /// <summary>
  /// Reads whichever text control is visible. On success it replaces xmlWork, rebuilds the fields
  /// and tree, revalidates and recolours. It calls OnContentUpdated directly rather than
  /// OnXmlEdited, so no PushEdit happens here.
  /// </summary>
  private bool SyncTextBoxText(bool showMessage)
  {
    string message;

    // try to parse the text back, rebuild the views and refresh the issues list
    string text = textOverlay != null && textOverlay.IsTextBoxVisible()
      ? textOverlay.GetTextBox().Text
      : documentHost.GetDocument().GetText();

    if (XmlConfigDocument.TryParse(text, out var newXDoc, out message))
    {
      this.xmlWork = newXDoc;
      // The editor text is regenerated from the parsed document on the next showing, which can
      // change its formatting.
      textboxDirty = true;
      labelError.Visible = false;
      updating = true;
      try
      {
        BuildToolsPanel();
        PopulateTreeView(null);
      }
      finally
      {
        updating = false;
      }

      UpdateListView();
      OnContentUpdated();
      return true;
    }

    // show the error and keep the unparsed text as the current edit
    labelError.Text = message;
    labelError.Visible = true;
    // Keeps the bad text from being replaced by RefreshEditorText, so the user can correct it.
    textboxDirty = false;

    if (showMessage)
    {
      throw new FormatException(string.Format(LocalizedStrings.CheckWellFormedMessage(), message));
    }

    return false;
  }

  private void UpdateListView()
  {
    // Without a document the list is simply emptied.
    this.issues = this.xmlWork == null
      ? new List<ResourceEntry>()
      : ConfigValidator.Validate(this.xmlWork);
    listView1.BeginUpdate();
    try
    {
      listView1.Items.Clear();
      foreach (var issue in issues)
      {
        var item = new ListViewItem(issue.GetOwner().ToString());
        item.SubItems.Add(issue.GetIndex() > 0 ? issue.GetIndex().ToString() : string.Empty);
        item.SubItems.Add(issue.GetName());
        item.Tag = issue;
        // The colour follows the level returned by GetOwner: the error colour, the warning colour,
        // or ordinary text.
        item.ForeColor = issue.GetOwner() == DiagnosticLevel.Error
          ? ThemeManager.GetErrorColor()
          : issue.GetOwner() == DiagnosticLevel.Warning
            ? ThemeManager.GetWarningColor()
            : ThemeManager.GetTextColor();
        listView1.Items.Add(item);
      }
    }
    finally
    {
      listView1.EndUpdate();
    }
  }

  private void listView1_DoubleClick(object sender, EventArgs e)
  {
    if (listView1.SelectedItems.Count == 0)
    {
      return;
    }

    var issue = (ResourceEntry)listView1.SelectedItems[0].Tag;
    if (issue.GetParent() != null)
    {
      tabControl1.SelectedIndex = 1;
      var treeNode = issue.GetParent() as XNode
                     ?? ((XAttribute)issue.GetParent()).Parent;
      SelectTreeNodeForXmlNode(treeNode);
    }
    else if (issue.GetIndex() > 0)
    {
      tabControl1.SelectedIndex = 2;
      documentHost.GetView().GetScroller().GoToLine(Math.Max(0, issue.GetIndex() - 1));
    }
  }

  /// <summary>
  /// Runs after every structural or field edit: revalidate, recolour against the baseline, then
  /// record the edit.
  /// </summary>
  private void OnXmlEdited()
  {
    UpdateListView();
    OnContentUpdated();
    PushEdit();
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      sharedControlTip.Dispose();
    }

    base.Dispose(disposing);
  }

  private void toolsPanel_Resize(object sender, EventArgs e)
  {
    UpdateToolstripItems();
  }

  private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
  {
    treeView1_AfterSelect();
  }

  private void schemaTreeView_HandleCreated(object sender, EventArgs e)
  {
    WindowRedraw.ApplyTreeViewStyle(treeView1);
  }

  /// <summary>
  /// Only the editor document's changes are wired to this handler in the constructor.
  /// </summary>
  private void TextBox1_TextChanged(object sender, SelectionEventArgs e)
  {
    // the text now holds edits that are not in the tree yet
    if (!updating)
    {
      textboxDirty = false;
    }
  }

  /// <summary>
  /// RefreshEditorText returns early when the text holds pending edits, so switching back to the
  /// tab keeps them.
  /// </summary>
  private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
  {
    if (tabControl1.SelectedIndex == 2)
    {
      // reflect tree changes into text before showing
      RefreshEditorText();
    }
  }

  private void find_Click(object sender, EventArgs e)
  {
    // switch to text tab and open the search
    tabControl1.SelectedIndex = 2;
    // A visible overlay text box takes precedence over the code editor.
    if (textOverlay != null && textOverlay.IsTextBoxVisible())
    {
      TextFinder.FindInTextBox(FindForm(), textOverlay.GetTextBox(), findOptions, false);
      return;
    }

    TextFinder.FindInEditor(FindForm(), documentHost, findOptions, false);
  }

  /// <summary>
  /// Adapters with the event-handler signature for the toolbar buttons; the parameterless overloads
  /// do the work.
  /// </summary>
  private void AddElement_Click(object sender, EventArgs e)
  {
    AddElement_Click();
  }

  private void AddComment_Click(object sender, EventArgs e)
  {
    AddComment_Click();
  }

  /// <summary>
  /// Step -1 moves the selected node one place earlier among its siblings and 1 one place later, as
  /// decided by MoveNode.
  /// </summary>
  private void MoveUp_Click(object sender, EventArgs e)
  {
    MoveSelectedNode(-1);
  }

  private void MoveDown_Click(object sender, EventArgs e)
  {
    MoveSelectedNode(1);
  }
}
