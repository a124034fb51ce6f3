/*
 * Edits binary content as a tree. ContentEncoder parses the bytes into TreeItem nodes, each shown
 * as a TreeNode tagged with that item, and a right-hand panel edits the selected item's name,
 * field type, data type and data text. Selecting a node copies the item into the editors; editor
 * changes write straight back into the tagged item, set _modified and call PushEdit.
 * ReadOriginalBytes serializes the tree only when parsing succeeded and something changed.
 * OnContentUpdated tints nodes whose path is absent from a cached baseline parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

public sealed class TreeDataEditor : BinaryDocumentView
{
	#region Fields

	private TreeView _dataTree = new TreeView();
	private TextBox _edName = new TextBox();
	private ComboBox _edFieldType = new ComboBox();
	private ComboBox _edDataType = new ComboBox();
	private TextBox _edData = new TextBox();
	private Label _errLabel = new Label();
	private ToolStripButton _tbAdd;
	private ToolStripButton _tbAddStruct;
	private ToolStripButton _tbDelete;
	/// <summary>
	/// Result of the last parse; while false, tree edits and re-serializing are blocked.
	/// </summary>
	private bool _valid;
	private bool _modified;
	private bool _inSetData = false;
	private byte[] _originalData;
	private FormatOptions _edCommands = new FormatOptions();

	/// <summary>
	/// Baseline for change tinting, keyed by the chain of display strings from the root down to
	/// each item.
	/// </summary>
	private Dictionary<string, TreeItem> _originalNodes = new Dictionary<string, TreeItem>();

	#endregion

	#region Constructors

	public TreeDataEditor()
	{
		_dataTree.Dock = DockStyle.Fill;
		_dataTree.HideSelection = false;
		_dataTree.AfterSelect += this.DataToEditor;

		_edName.Dock = DockStyle.Top;

		_edFieldType.Dock = DockStyle.Top;
		_edFieldType.DropDownStyle = ComboBoxStyle.DropDownList;
		_edFieldType.Items.AddRange(new object[]
		{
			StringTable.epw(2071054717),
			StringTable.epw(2071067290),
			StringTable.epw(2071067273),
			StringTable.epw(2071067323)
		});

		_edDataType.Dock = DockStyle.Top;
		_edDataType.DropDownStyle = ComboBoxStyle.DropDownList;
		_edDataType.Items.AddRange(new object[]
		{
			StringTable.epw(2071054717),
			StringTable.epw(2071067263),
			StringTable.epw(2071067239),
			StringTable.epw(2071067247),
			StringTable.epw(2071067543)
		});

		_edData.Dock = DockStyle.Fill;
		_edData.Multiline = true;
		_edData.ScrollBars = ScrollBars.Both;
		_edData.AcceptsReturn = true;
		_edData.Font = new System.Drawing.Font(StringTable.epw(2071064257), 9.75F);

		_edName.TextChanged += this.EditorToData;
		_edFieldType.SelectedIndexChanged += this.EditorToData;
		_edDataType.SelectedIndexChanged += this.EditorToData;
		_edData.TextChanged += this.EditorToData;

		// Top-docked controls added later sit higher, so adding them in reverse gives each editor
		// its label above it, with _edName first and _edData filling the rest.
		Panel editPanel = new Panel();
		editPanel.Dock = DockStyle.Right;
		editPanel.Width = 280;
		editPanel.Padding = new Padding(8);
		editPanel.Controls.Add(_edData);
		editPanel.Controls.Add(new Label() { Text = LocalizedStrings.bmi(), Dock = DockStyle.Top, Height = 20 });
		editPanel.Controls.Add(_edDataType);
		editPanel.Controls.Add(new Label() { Text = LocalizedStrings.bmj(), Dock = DockStyle.Top, Height = 20 });
		editPanel.Controls.Add(_edFieldType);
		editPanel.Controls.Add(new Label() { Text = LocalizedStrings.bmk(), Dock = DockStyle.Top, Height = 20 });
		editPanel.Controls.Add(_edName);
		editPanel.Controls.Add(new Label() { Text = LocalizedStrings.awi(), Dock = DockStyle.Top, Height = 20 });

		_errLabel.Dock = DockStyle.Top;
		_errLabel.AutoSize = true;
		_errLabel.Visible = false;
		_errLabel.ForeColor = System.Drawing.Color.DarkRed;
		_errLabel.Padding = new Padding(6);

		// _dataTree is added first so that, as the Fill control, it takes the space the right
		// panel and the top error label leave.
		Controls.Add(_dataTree);
		Controls.Add(editPanel);
		Controls.Add(_errLabel);
	}

	#endregion

	#region BinaryDocumentView members

	public override void Save(ToolStripBar toolBar)
	{
		// add items to toolbar
		toolBar.AddButton(LocalizedStrings.avy(), IconCache.GetWarningIcon(), this.OnFind, LocalizedStrings.bmz());
		// The three editing buttons are kept so that SetControlsState can toggle them.
		_tbAdd = toolBar.AddButton(LocalizedStrings.bnc(), IconCache.GetImageO(), this.OnAdd, LocalizedStrings.bnd());
		_tbAddStruct = toolBar.AddButton(LocalizedStrings.bne(), IconCache.GetImageO(), this.OnAddStruct, LocalizedStrings.bnf());
		_tbDelete = toolBar.AddButton(LocalizedStrings.avw(), IconCache.GetDeleteIcon(), this.OnDelete, LocalizedStrings.bng());
	}

	public override bool ProcessHostKey(Control cntrl, IWin32Window wnd, bool shift)
	{
		// The text boxes are tested before the whole view because they lie inside it; controls
		// outside the view return false.
		if (TextFinder.IsControlWithin(_edName, cntrl))
		{
			TextFinder.FindInTextBox(wnd, _edName, _edCommands, shift);
			return true;
		}
		else if (TextFinder.IsControlWithin(_edData, cntrl))
		{
			TextFinder.FindInTextBox(wnd, _edData, _edCommands, shift);
			return true;
		}
		else if (TextFinder.IsControlWithin(this, cntrl))
		{
			TextFinder.FindInTree(wnd, _dataTree, _edCommands, shift);
			return true;
		}

		return false;
	}

	protected override void OnBytesLoaded(byte[] data)
	{
		// A null load is treated as empty bytes, which are then parsed like any other input.
		_originalData = data == null ? new byte[0] : data;
		_modified = false;

		List<TreeItem> root;
		string errors;
		_valid = ContentEncoder.TryParse(_originalData, out root, out errors);

		// initialize
		_dataTree.Nodes.Clear();
		SetControlsState(_valid);

		if (!_valid)
		{
			// errors may be null on failure, so a localized fallback message is shown.
			_errLabel.Text = errors ?? LocalizedStrings.bnr();
			_errLabel.Visible = true;
		}
		else
		{
			// The baseline re-parses the current entry's cached bytes, not data; if that yields no
			// list, the map is empty and every node shows as changed.
			_errLabel.Visible = false;

			// cache original tree
			_originalNodes = CacheTree(CacheTree());

			foreach (TreeItem field in root)
			{
				_dataTree.Nodes.Add(TreeNodeFromField(field));
			}

			// select root
			if (_dataTree.Nodes.Count > 0)
			{
				// Selecting fires AfterSelect, which fills the editors through CopyData.
				_dataTree.SelectedNode = _dataTree.Nodes[0];
			}

			OnContentUpdated();
		}
	}

	protected override byte[] ReadOriginalBytes()
	{
		// Unparsed or unedited content is returned exactly as loaded.
		if (!_valid || !_modified)
		{
			return _originalData ?? new byte[0];
		}

		// reset data array from tree
		return ContentEncoder.Serialize(BuildStructFromNodes(_dataTree.Nodes), _originalData);
	}

	protected override void OnContentUpdated()
	{
		if (!_valid)
		{
			return;
		}

		// look for modified nodes
		CalculateChanges(_dataTree.Nodes, string.Empty);
	}

	private void CalculateChanges(TreeNodeCollection nodes, string path)
	{
		foreach (TreeNode node in nodes)
		{
			TreeItem field = (TreeItem)node.Tag;
			string fieldName = path + StringTable.epw(2071042825) + field.ToDisplayString();

			TreeItem origField;
			// Each key embeds the display text of the node and all of its ancestors, so editing a
			// parent also tints every descendant; siblings with identical text share one key.
			bool modified = !_originalNodes.TryGetValue(fieldName, out origField) || origField.ToDisplayString() != field.ToDisplayString();

			node.BackColor = modified ? ColorPalette.GetChangedColor() : System.Drawing.Color.Empty;

			CalculateChanges(node.Nodes, fieldName);
		}
	}

	private Dictionary<string, TreeItem> CacheTree(List<TreeItem> nodes)
	{
		Dictionary<string, TreeItem> dic = new Dictionary<string, TreeItem>();

		if (nodes != null)
		{
			CacheTree(nodes, string.Empty, dic);
		}

		return dic;
	}

	static private void CacheTree(IList<TreeItem> nodes, string path, Dictionary<string, TreeItem> map)
	{
		foreach (TreeItem field in nodes)
		{
			string name = path + StringTable.epw(2071042825) + field.ToDisplayString();
			map[name] = field;
			// Walks depth-first with the extended path as prefix; a later duplicate path
			// overwrites the earlier entry.
			CacheTree(field.Children, name, map);
		}
	}

	private List<TreeItem> CacheTree()
	{
		// Uses null bytes when there is no current entry; parse errors are ignored here.
		ContentEncoder.TryParse(GetCurrentEntry() == null ? null : GetCurrentEntry().GetCachedBytes(), out List<TreeItem> fields, out string errors);
		return fields;
	}

	private TreeNode TreeNodeFromField(TreeItem field)
	{
		TreeNode node = new TreeNode(field.ToDisplayString()) { Tag = field };

		foreach (TreeItem nested in field.Children)
		{
			node.Nodes.Add(TreeNodeFromField(nested));
		}

		if (node.Nodes.Count > 0)
		{
			node.Expand();
		}

		return node;
	}

	private void CopyData()
	{
		if (IsBusy() || _inSetData)
		{
			return;
		}

		// The as cast turns a non-TreeItem tag into null, which clears the editors and disables
		// them.
		TreeItem curData = _dataTree.SelectedNode == null ? null : _dataTree.SelectedNode.Tag as TreeItem;

		// keep the change handlers from writing back while the editors are filled
		_inSetData = true;

		// copy item data to the editors
		_edName.Text = curData == null ? string.Empty : curData.LocalName;
		// An item not in the list leaves SelectedIndex at -1, so the check below falls back to the
		// first entry, which stands for none.
		_edFieldType.SelectedItem = (string.IsNullOrEmpty(curData == null ? null : curData.Prefix) ? StringTable.epw(2071054717) : curData.Prefix);

		if (_edFieldType.SelectedIndex < 0)
		{
			_edFieldType.SelectedIndex = 0;
		}

		_edDataType.SelectedItem = (string.IsNullOrEmpty(curData == null ? null : curData.Modifier) ? StringTable.epw(2071054717) : curData.Modifier);

		if (_edDataType.SelectedIndex < 0)
		{
			_edDataType.SelectedIndex = 0;
		}

		_edData.Text = curData == null ? string.Empty : curData.ModifierArgument ?? string.Empty;

		bool enabled = curData != null && _valid;
		_edName.Enabled = enabled;
		// Negated items keep their field type; && stops before reading curData when it is null.
		_edFieldType.Enabled = enabled && !curData.Negated;
		_edDataType.Enabled = enabled;
		// Data text is editable only when a data type other than the first entry is chosen.
		_edData.Enabled = enabled && _edDataType.SelectedIndex > 0;

		_inSetData = false;
	}

	private void EditorToData(object sender, EventArgs e)
	{
		// _inSetData makes this ignore the change events that CopyData raises while it fills the
		// editors.
		if (IsBusy() || _inSetData || !_valid || _dataTree.SelectedNode == null)
		{
			return;
		}

		TreeItem field = (TreeItem)_dataTree.SelectedNode.Tag;

		field.LocalName = _edName.Text;
		// Index 0 means none: Prefix becomes empty and Modifier null, and without a Modifier the
		// data text is dropped as null.
		field.Prefix = _edFieldType.SelectedIndex <= 0 ? string.Empty : _edFieldType.Text;
		field.Modifier = _edDataType.SelectedIndex <= 0 ? null : _edDataType.Text;
		field.ModifierArgument = field.Modifier == null ? null : _edData.Text;
		_edData.Enabled = (field.Modifier != null);

		_dataTree.SelectedNode.Text = field.ToDisplayString();

		_modified = true;
		PushEdit();
	}

	private void AddField(bool add)
	{
		if (!_valid)
		{
			return;
		}

		// add is true for the struct button; then the new item is Negated and gets a Modifier with
		// an empty argument.
		string resName = InputPrompt.Show(this.FindForm(), add ? LocalizedStrings.bne() : LocalizedStrings.bnc(), LocalizedStrings.boq(), string.Empty, null);

		// Cancelling or an empty entry adds nothing; a name of only spaces passes and becomes
		// empty after Trim.
		if (string.IsNullOrEmpty(resName))
		{
			return;
		}

		TreeItem newField = new TreeItem()
		{
			LocalName = resName.Trim(),
			Negated = add
		};

		// Same string as the second _edDataType entry, so CopyData selects that entry.
		newField.Modifier = add ? StringTable.epw(2071067263) : null;
		newField.ModifierArgument = add ? string.Empty : null;

		TreeNode newTreeNode = TreeNodeFromField(newField);

		TreeNode curNode = _dataTree.SelectedNode;
		TreeItem curField = curNode == null ? null : curNode.Tag as TreeItem;

		// A Negated item takes no children, so the new item goes to its parent, or to the root
		// when it has none.
		if (curField != null && curField.Negated)
		{
			curNode = curNode.Parent;
			curField = curNode == null ? null : curNode.Tag as TreeItem;
		}

		if (curField == null)
		{
			// add at root level if no node or current node does not allow children
			_dataTree.Nodes.Add(newTreeNode);
		}
		else
		{
			// At root level only the tree node is added, because BuildStructFromNodes rebuilds
			// every list from the tree before saving.
			curField.Children.Add(newField);
			curNode.Nodes.Add(newTreeNode);
			curNode.Expand();
		}

		// Selecting the new node loads it into the editors.
		_dataTree.SelectedNode = newTreeNode;

		_modified = true;
		PushEdit();
	}

	private void DeleteField()
	{
		TreeNode node = _dataTree.SelectedNode;

		if (!_valid || node == null)
		{
			return;
		}

		TreeItem field = (TreeItem)node.Tag;

		// delete it
		if (node.Parent == null)
		{
			// A root node has no parent item, so it only leaves the tree; a child is also removed
			// from its parent's Children.
			_dataTree.Nodes.Remove(node);
		}
		else
		{
			((TreeItem)node.Parent.Tag).Children.Remove(field);
			node.Parent.Nodes.Remove(node);
		}

		_modified = true;
		PushEdit();
	}

	static private List<TreeItem> BuildStructFromNodes(TreeNodeCollection nodes)
	{
		List<TreeItem> fields = new List<TreeItem>();

		foreach (TreeNode node in nodes)
		{
			TreeItem origfield = (TreeItem)node.Tag;
			// Reuses the tagged items and replaces each Children list with one rebuilt in tree
			// order, so the tree alone decides what gets serialized.
			origfield.Children = BuildStructFromNodes(node.Nodes);
			fields.Add(origfield);
		}

		return fields;
	}

	private void SetControlsState(bool valid)
	{
		// restrict what can be edited if there was a problem
		_dataTree.Enabled = valid;
		_edName.Enabled = valid;
		_edFieldType.Enabled = valid;
		_edDataType.Enabled = valid;
		_edData.Enabled = valid;

		// restrict what can be changed by menu/toolbar actions
		if (_tbAdd != null)
		{
			// Save creates all three buttons together, so checking _tbAdd covers them; before Save
			// only the controls above change.
			_tbAdd.Enabled = valid;
			_tbAddStruct.Enabled = valid;
			_tbDelete.Enabled = valid;
		}
	}

	#endregion

	#region Events

	private void DataToEditor(object sender, TreeViewEventArgs e)
	{
		CopyData();
	}

	private void OnFind(object sender, EventArgs e)
	{
		TextFinder.FindInTree(this.FindForm(), _dataTree, _edCommands, false);
	}

	private void OnAddStruct(object sender, EventArgs e)
	{
		AddField(true);
	}

	private void OnAdd(object sender, EventArgs e)
	{
		AddField(false);
	}

	private void OnDelete(object sender, EventArgs e)
	{
		DeleteField();
	}

	#endregion
}
