/*
 * Edits a binary form resource visually, showing the parsed node tree as an object tree, as a
 * preview on DesignSurface and through a property grid. Two roots are kept: designRoot is edited
 * and displayed, while formRoot is what gets serialized; designRoot is typeMap.keyType when
 * ApplyAncestors supplies one, else formRoot. typeMap.entries maps each design node to its
 * formRoot counterpart, which GetFormNode creates on demand, and each change is written to both.
 * Edits then set formRoot.IsModified, re-render through RenderPreview or RebuildTree, and call
 * PushEdit. Tree and surface selections mirror each other, and syncingSelection stops the echo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Визуальный редактор форм Delphi: палитра компонентов, дерево объектов,
/// превью формы с перетаскиванием и PropertyGrid для свойств.
/// </summary>
public sealed partial class DesignerForm : BinaryDocumentView
{
	private readonly ToolStrip toolStrip = new ToolStrip();
	private readonly ListBox paletteList = new ListBox();
	private readonly TreeView objectTree = new TreeView();
	private readonly Label selectionLabel = new Label();
	private readonly PropertyGrid propertyGrid = new PropertyGrid();
	private readonly DesignSurface surface = new DesignSurface();
	private readonly ImageList icons = new ImageList();
	/// <summary>
	/// Maps each design node to its current tree item; cleared whenever the tree is rebuilt,
	/// because the items are recreated.
	/// </summary>
	private readonly Dictionary<ConfigNode, TreeNode> nodeMap = new Dictionary<ConfigNode, TreeNode>();

	private ToolStripButton snapButton;
	/// <summary>
	/// Its entries map design nodes to their counterparts under formRoot; when both roots are the
	/// same, AttachNode maps a new node to itself.
	/// </summary>
	private TypeMap typeMap;
	private ConfigNode designRoot;
	private ConfigNode formRoot;
	/// <summary>
	/// Owned here and shared with surface.previewSource; replaced on each render and disposed both
	/// on replacement and in Dispose.
	/// </summary>
	private BitmapHolder preview;
	/// <summary>
	/// True while the surface selection is pushed into the tree, so OnTreeAfterSelect does not push
	/// it straight back.
	/// </summary>
	private bool syncingSelection;
	private FormatOptions findOptions = new FormatOptions();

	public DesignerForm()
	{
		// Icons are loaded before the palette and tree are filled, since both look up images by
		// key.
		icons.ColorDepth = ColorDepth.Depth32Bit;
		icons.ImageSize = new Size(16, 16);
		LoadIcons();
		BuildToolbar();
		BuildPalette();

		objectTree.Dock = DockStyle.Fill;
		objectTree.HideSelection = false;
		objectTree.ImageList = icons;
		objectTree.AfterSelect += OnTreeAfterSelect;

		surface.Dock = DockStyle.Fill;
		surface.AllowDrop = true;
		surface.AddSelectionChangedHandler(OnSurfaceSelectionChanged);
		surface.AddNodeMovedHandler(OnSurfaceNodeMoved);
		surface.AddNudgedHandler(OnSurfaceNudged);
		surface.AddDeleteRequestedHandler(OnSurfaceDeleteRequested);
		surface.AddItemDroppedHandler(OnSurfaceItemDropped);

		propertyGrid.Dock = DockStyle.Fill;
		propertyGrid.ToolbarVisible = true;
		propertyGrid.HelpVisible = true;
		propertyGrid.PropertySort = PropertySort.Categorized;

		selectionLabel.Dock = DockStyle.Top;
		selectionLabel.Height = 22;
		selectionLabel.TextAlign = ContentAlignment.MiddleLeft;
		selectionLabel.Padding = new Padding(4, 0, 0, 0);
		selectionLabel.Font = new Font(SystemFonts.MessageBoxFont, FontStyle.Bold);

		Panel pn = new Panel { Dock = DockStyle.Fill };
		pn.Controls.Add(propertyGrid);
		// WinForms docks the last-added control first, so the Top label takes its strip before the
		// Fill grid takes the rest. The toolbar and outer split below rely on the same order.
		pn.Controls.Add(selectionLabel);

		SplitContainer rightSplit = new SplitContainer
		{
			Dock = DockStyle.Fill,
			Orientation = Orientation.Vertical,
			FixedPanel = FixedPanel.Panel2,
		};
		rightSplit.Panel1.Controls.Add(surface);
		rightSplit.Panel2.Controls.Add(pn);

		Label lbStd = new Label
		{
			Text = LocalizedStrings.awe(),
			Dock = DockStyle.Top,
			Height = 20,
			TextAlign = ContentAlignment.MiddleLeft,
			Padding = new Padding(4, 0, 0, 0),
		};
		Panel pl = new Panel { Dock = DockStyle.Fill };
		pl.Controls.Add(paletteList);
		pl.Controls.Add(lbStd);

		SplitContainer leftSplit = new SplitContainer
		{
			Dock = DockStyle.Fill,
			Orientation = Orientation.Horizontal,
			FixedPanel = FixedPanel.Panel1,
		};
		leftSplit.Panel1.Controls.Add(pl);
		leftSplit.Panel2.Controls.Add(objectTree);

		SplitContainer outerSplit = new SplitContainer
		{
			Dock = DockStyle.Fill,
			FixedPanel = FixedPanel.Panel1,
		};
		outerSplit.Panel1.Controls.Add(leftSplit);
		outerSplit.Panel2.Controls.Add(rightSplit);

		Controls.Add(outerSplit);
		Controls.Add(toolStrip);

		// Splitter distances need a real width, so they are set from SizeChanged. The flag is
		// cleared again in finally, so it only blocks calls that re-enter while the distances
		// change; each later size change recomputes them.
		bool layoutReady = false;
		outerSplit.SizeChanged += delegate
		{
			if (layoutReady || outerSplit.Width <= 0)
			{
				return;
			}
			layoutReady = true;
			try
			{
				// The left pane gets 34 % of the width within both panes' minimum sizes: 340 at
				// 1000 px. The palette gets a third of the left height, clamped to 100..190 (150
				// at 450), and the preview gets at least 260 px or 55 %.
				outerSplit.SplitterDistance = Math.Max(outerSplit.Panel1MinSize, Math.Min((int)(outerSplit.Width * 0.34), outerSplit.Width - outerSplit.Panel2MinSize));
				leftSplit.SplitterDistance = Math.Min(190, Math.Max(100, leftSplit.Height / 3));
				rightSplit.SplitterDistance = Math.Max(260, (int)(rightSplit.Width * 0.55));
			}
			finally
			{
				layoutReady = false;
			}
		};
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// The preview and icon list are owned here; the surface only borrows the preview.
			if (preview != null)
			{
				preview.Dispose();
			}
			icons.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The order matters: the old preview is disposed, the form parsed and ancestors applied, the
	/// tree built and the preview rendered. Only then is the first tree item selected, so its
	/// AfterSelect handler finds frames on the surface.
	/// </summary>
	protected override void OnBytesLoaded(byte[] data)
	{
		if (preview != null)
		{
			preview.Dispose();
			preview = null;
		}
		formRoot = DelphiFormReader.ParseFormObject(data);
		// Ancestor resources come from the current entry, and the returned map also supplies
		// designRoot.
		typeMap = DelphiFormReader.ApplyAncestors(formRoot, DelphiFormReader.CollectAncestorResources(GetCurrentEntry()));
		designRoot = typeMap.keyType ?? formRoot;

		nodeMap.Clear();
		objectTree.Nodes.Clear();
		objectTree.Nodes.Add(CreateTreeNode(designRoot));
		objectTree.ExpandAll();

		RenderPreview();
		if (objectTree.Nodes.Count > 0)
		{
			objectTree.SelectedNode = objectTree.Nodes[0];
		}
	}

	protected override byte[] ReadOriginalBytes()
	{
		// formRoot is serialized, not designRoot, so edits reach the output only through the
		// mirrored form nodes.
		return DelphiFormReader.SerializeForm(formRoot);
	}

	public override void Save(ToolStripBar bar)
	{
		// Adds the find and show-text buttons to the host's bar.
		bar.AddButton(LocalizedStrings.avy(), IconCache.GetWarningIcon(), OnFindClick, LocalizedStrings.bmz());
		bar.AddButton(LocalizedStrings.bek(), null, OnShowTextClick, LocalizedStrings.bel());
	}

	public override bool ProcessHostKey(Control control, IWin32Window owner, bool reverse)
	{
		// Returns false when focus is outside this view, so the host handles the key; otherwise it
		// runs the tree search forward or backward. findOptions is shared with OnFindClick.
		if (!TextFinder.IsControlWithin(this, control))
		{
			return false;
		}
		TextFinder.FindInTreeWithTextSelector(owner, objectTree, findOptions, reverse, node => GetNodeSearchText(node));
		return true;
	}

	private static string GetNodeSearchText(TreeNode node)
	{
		// The search text is the tree label plus field names and values, joined by one separator.
		// A property item adds its one field. A component item adds its attributes except lists
		// and collections, which have their own child items.
		string text = node.Text ?? string.Empty;
		MatchCandidate candidate = node.Tag as MatchCandidate;
		if (candidate == null)
		{
			return text;
		}
		if (candidate.Target != null)
		{
			return text + StringTable.epw(2071040393) + candidate.Target.Name + StringTable.epw(2071040393) + GetValueSearchText(candidate.Target.Value, candidate.Index, candidate.Pattern);
		}
		if (candidate.Source == null)
		{
			return text;
		}
		foreach (ComponentField field in candidate.Source.Attributes)
		{
			if (field.Value != null && field.Value.Kind != ValueTag.List && field.Value.Kind != ValueTag.Collection)
			{
				string text2 = GetValueText(field.Value);
				if (text2.Length > 0)
				{
					text = text + StringTable.epw(2071040393) + field.Name + StringTable.epw(2071040393) + text2;
				}
			}
		}
		return text;
	}

	private static string GetValueSearchText(ValueDescriptor value, int index, GroupEntry group)
	{
		if (value == null)
		{
			return string.Empty;
		}
		// A valid index picks one list entry, and a group picks the fields of one collection item;
		// otherwise the whole value is used.
		if (index >= 0 && value.Children != null && index < value.Children.Count)
		{
			return GetValueText(value.Children[index]);
		}
		if (group == null)
		{
			return GetValueText(value);
		}
		string text = string.Empty;
		foreach (ComponentField field in group.Items)
		{
			string text2 = GetValueText(field.Value);
			if (text2.Length > 0)
			{
				text = text + StringTable.epw(2071040393) + field.Name + StringTable.epw(2071040393) + text2;
			}
		}
		return text;
	}

	private static string GetValueText(ValueDescriptor value)
	{
		if (value == null)
		{
			return string.Empty;
		}
		// Only strings, identifiers and integers give text; other kinds return empty and stay out
		// of the search. Integers are printed from Offset using the invariant culture.
		if (value.IsStringKind() || value.Kind == ValueTag.Ident)
		{
			return value.Label ?? string.Empty;
		}
		ValueTag kind = value.Kind;
		if (kind == ValueTag.Int8 || kind == ValueTag.Int16 || kind == ValueTag.Int32 || kind == ValueTag.Int64)
		{
			return value.Offset.ToString(CultureInfo.InvariantCulture);
		}
		return string.Empty;
	}

	private void BuildToolbar()
	{
		toolStrip.GripStyle = ToolStripGripStyle.Hidden;
		toolStrip.Dock = DockStyle.Top;

		// Starts checked to match the surface defaults of gridSize 8 with the grid shown. The
		// handler is attached after the initial Checked, so it does not run during construction.
		snapButton = new ToolStripButton(LocalizedStrings.bea())
		{
			CheckOnClick = true,
			Checked = true,
			ToolTipText = LocalizedStrings.beb(),
		};
		snapButton.CheckedChanged += OnSnapCheckedChanged;
		toolStrip.Items.Add(snapButton);
		toolStrip.Items.Add(new ToolStripSeparator());

		ToolStripDropDownButton ddb = new ToolStripDropDownButton(LocalizedStrings.awf())
		{
			ToolTipText = LocalizedStrings.bcb(),
		};
		ddb.DropDownItems.Add(LocalizedStrings.bcc(), null, OnAlignLeftClick);
		ddb.DropDownItems.Add(LocalizedStrings.bec(), null, OnAlignCenterClick);
		ddb.DropDownItems.Add(LocalizedStrings.bce(), null, OnAlignRightClick);
		ddb.DropDownItems.Add(new ToolStripSeparator());
		ddb.DropDownItems.Add(LocalizedStrings.bcf(), null, OnAlignTopClick);
		ddb.DropDownItems.Add(LocalizedStrings.bed(), null, OnAlignMiddleClick);
		ddb.DropDownItems.Add(LocalizedStrings.bch(), null, OnAlignBottomClick);
		toolStrip.Items.Add(ddb);

		ToolStripDropDownButton ddb2 = new ToolStripDropDownButton(LocalizedStrings.awg())
		{
			ToolTipText = LocalizedStrings.bci(),
		};
		ddb2.DropDownItems.Add(LocalizedStrings.bcj(), null, OnSameWidthClick);
		ddb2.DropDownItems.Add(LocalizedStrings.bck(), null, OnSameHeightClick);
		ddb2.DropDownItems.Add(LocalizedStrings.bcl(), null, OnSameSizeClick);
		toolStrip.Items.Add(ddb2);

		ToolStripDropDownButton ddb3 = new ToolStripDropDownButton(LocalizedStrings.bee())
		{
			ToolTipText = LocalizedStrings.bef(),
		};
		ddb3.DropDownItems.Add(LocalizedStrings.beg(), null, OnBringToFrontClick);
		ddb3.DropDownItems.Add(LocalizedStrings.beh(), null, OnSendToBackClick);
		toolStrip.Items.Add(ddb3);

		toolStrip.Items.Add(new ToolStripSeparator());
		toolStrip.Items.Add(new ToolStripButton(LocalizedStrings.bei(), null, OnDuplicateClick)
		{
			ToolTipText = LocalizedStrings.bej(),
		});
		toolStrip.Items.Add(new ToolStripButton(LocalizedStrings.avw(), null, OnDeleteClick)
		{
			ToolTipText = LocalizedStrings.bcu(),
		});
	}

	private void BuildPalette()
	{
		paletteList.Dock = DockStyle.Fill;
		paletteList.IntegralHeight = false;
		paletteList.BorderStyle = BorderStyle.None;
		// Owner-drawn fixed-height items let each entry show its type icon.
		paletteList.DrawMode = DrawMode.OwnerDrawFixed;
		paletteList.ItemHeight = 22;
		paletteList.DrawItem += OnPaletteDrawItem;

		for (int i = 0; i < ControlSpec2.Entries.Length; i++)
		{
			paletteList.Items.Add(ControlSpec2.Entries[i]);
		}

		// These captured locals are shared by the mouse handlers. A press records the item and
		// point, a move past the drag threshold starts drag-drop, and the release clears the armed
		// item.
		int hoverIndex = -1;
		Point mouseStart = Point.Empty;
		paletteList.MouseDown += delegate(object sender, MouseEventArgs e)
		{
			int num = paletteList.IndexFromPoint(e.Location);
			if (num >= 0)
			{
				paletteList.SelectedIndex = num;
				// The second press of a double-click leaves hoverIndex at -1, as set by the first
				// click's MouseUp, so it cannot start a drag; the DoubleClick handler adds the
				// component instead.
				if (e.Clicks >= 2)
				{
					return;
				}
			}
			hoverIndex = num;
			mouseStart = e.Location;
		};
		paletteList.MouseMove += delegate(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || hoverIndex < 0)
			{
				return;
			}
			// Drag-drop starts only after the pointer leaves the system drag rectangle, so a plain
			// click does not begin one.
			if (Math.Abs(e.X - mouseStart.X) < SystemInformation.DragSize.Width && Math.Abs(e.Y - mouseStart.Y) < SystemInformation.DragSize.Height)
			{
				return;
			}
			ControlSpec2 spec = paletteList.Items[hoverIndex] as ControlSpec2;
			if (spec != null)
			{
				// Only the spec key travels in the data object; the surface returns it as
				// droppedType, and ControlSpec2.FindByKey maps it back.
				paletteList.DoDragDrop(spec.Key, DragDropEffects.Copy);
			}
		};
		paletteList.MouseUp += delegate
		{
			hoverIndex = -1;
		};
		paletteList.DoubleClick += delegate(object sender, EventArgs e)
		{
			// DoubleClick carries no location, so the current mouse position is converted to list
			// coordinates.
			int index = paletteList.IndexFromPoint(paletteList.PointToClient(Control.MousePosition));
			if (index >= 0)
			{
				paletteList.SelectedIndex = index;
				ControlSpec2 spec = paletteList.Items[index] as ControlSpec2;
				if (spec != null)
				{
					// AddComponent subtracts the parent frame's position from (0, 0) and clamps at
					// 0, so the new component lands at the parent's top-left corner; a parent with
					// no frame gives 8, 8.
					AddComponent(spec, new Point(0, 0), false);
				}
			}
		};
	}

	private void OnPaletteDrawItem(object sender, DrawItemEventArgs e)
	{
		// Index is -1 when a repaint asks for an item while the list is empty.
		if (e.Index < 0)
		{
			return;
		}
		e.DrawBackground();
		if ((e.State & DrawItemState.Selected) != 0)
		{
			using (Brush brush = new SolidBrush(ThemeManager.GetSelectionColor()))
			{
				e.Graphics.FillRectangle(brush, e.Bounds);
			}
		}
		ControlSpec2 spec = (ControlSpec2)paletteList.Items[e.Index];
		// Types without a loaded icon get no image, but the text still starts at the same column.
		string text = GetIconKey(spec.Key);
		if (icons.Images.ContainsKey(text))
		{
			Image image = icons.Images[text];
			e.Graphics.DrawImage(image, e.Bounds.X + 2, e.Bounds.Y + 3, 16, 16);
		}
		using (Brush brush2 = new SolidBrush((e.State & DrawItemState.Selected) != 0 ? ThemeManager.GetSelectionTextColor() : ThemeManager.GetTextColor()))
		{
			e.Graphics.DrawString(spec.DecodeText(), e.Font, brush2, e.Bounds.X + 22, e.Bounds.Y + 3);
		}
	}

	public override void NotifyWordWrapChanged()
	{
		// Only the palette's owner-drawn items need repainting here.
		paletteList.Invalidate();
	}

	private void ShowFormText()
	{
		// Shows designRoot as text in a modal read-only window; the window and the box are both
		// disposed when it closes.
		if (designRoot == null)
		{
			return;
		}
		using (Form form = new Form())
		using (TextBox textBox = new TextBox())
		{
			form.Text = LocalizedStrings.bem();
			form.StartPosition = FormStartPosition.CenterParent;
			form.Width = 720;
			form.Height = 520;
			textBox.Multiline = true;
			textBox.ReadOnly = true;
			textBox.ScrollBars = ScrollBars.Both;
			textBox.Dock = DockStyle.Fill;
			textBox.Font = new Font(FontFamily.GenericMonospace, 9f);
			textBox.Text = DelphiFormReader.FormToText(designRoot);
			form.Controls.Add(textBox);
			form.ShowDialog(FindForm());
		}
	}

	private TreeNode CreateTreeNode(ConfigNode node)
	{
		// Builds items recursively and registers each component in nodeMap, tagging each item with
		// a MatchCandidate. String entries of list attributes and items of collection attributes
		// become extra child items, placed before the child components. They carry Target plus
		// Index or Pattern, so the property grid edits just that entry.
		TreeNode treeNode = new TreeNode(GetNodeText(node))
		{
			Tag = new MatchCandidate
			{
				Source = node,
			},
			ImageKey = GetIconKey(node.Name),
			SelectedImageKey = GetIconKey(node.Name),
		};
		nodeMap[node] = treeNode;
		for (int i = 0; i < node.Attributes.Count; i++)
		{
			ComponentField field = node.Attributes[i];
			if (field.Value.Kind == ValueTag.List && field.Value.Children != null)
			{
				for (int j = 0; j < field.Value.Children.Count; j++)
				{
					// Non-string list entries get no item of their own.
					if (field.Value.Children[j].IsStringKind())
					{
						treeNode.Nodes.Add(new TreeNode(field.Name + StringTable.epw(2071051902) + j.ToString(CultureInfo.InvariantCulture) + StringTable.epw(2071051878))
						{
							Tag = new MatchCandidate
							{
								Source = node,
								Target = field,
								Index = j,
							},
						});
					}
				}
			}
			else if (field.Value.Kind == ValueTag.Collection && field.Value.Attributes != null)
			{
				for (int k = 0; k < field.Value.Attributes.Count; k++)
				{
					treeNode.Nodes.Add(new TreeNode(field.Name + StringTable.epw(2071051902) + k.ToString(CultureInfo.InvariantCulture) + StringTable.epw(2071051878))
					{
						Tag = new MatchCandidate
						{
							Source = node,
							Target = field,
							Pattern = field.Value.Attributes[k],
						},
					});
				}
			}
		}
		for (int l = 0; l < node.Children.Count; l++)
		{
			treeNode.Nodes.Add(CreateTreeNode(node.Children[l]));
		}
		return treeNode;
	}

	private static string GetNodeText(ConfigNode node)
	{
		// Shows Description followed by Name, or Name alone. Hidden nodes get a marker prefix, as
		// do nodes with an odd Index, such as the placeholders GetFormNode creates.
		string text = string.IsNullOrEmpty(node.Description) ? node.Name : (node.Description + StringTable.epw(2071051521) + node.Name);
		if (node.IsHidden || (node.Index & 1) != 0)
		{
			text = StringTable.epw(2071051886) + text;
		}
		return text;
	}

	private void OnTreeAfterSelect(object sender, TreeViewEventArgs e)
	{
		// Tree-driven selection sets the properties first, then the surface, whose SelectNode
		// raises no event, so nothing echoes back.
		if (syncingSelection)
		{
			return;
		}
		MatchCandidate candidate = e.Node.Tag as MatchCandidate;
		ShowProperties(candidate);
		surface.SelectNode((candidate == null) ? null : candidate.Source);
	}

	private void OnSurfaceSelectionChanged(object sender, EventArgs e)
	{
		// For surface-driven selection, the flag suppresses AfterSelect while the tree follows.
		// The property grid then reads the tree's selected item.
		if (surface.primarySelection != null && nodeMap.TryGetValue(surface.primarySelection, out TreeNode node) && objectTree.SelectedNode != node)
		{
			syncingSelection = true;
			objectTree.SelectedNode = node;
			syncingSelection = false;
		}
		ShowProperties(objectTree.SelectedNode == null ? null : (objectTree.SelectedNode.Tag as MatchCandidate));
	}

	private void ShowProperties(MatchCandidate candidate)
	{
		// Without a source node, the label and grid are cleared.
		if (candidate == null || candidate.Source == null)
		{
			selectionLabel.Text = string.Empty;
			propertyGrid.SelectedObject = null;
			return;
		}
		string text = string.IsNullOrEmpty(candidate.Source.Description) ? candidate.Source.Name : candidate.Source.Description;
		// The label combines the hidden marker, the Description (or Name), an entry index for list
		// items, and the Name. A new adapter is created for each selection.
		if (candidate.Index >= 0)
		{
			text = text + StringTable.epw(2071051902) + candidate.Index.ToString(CultureInfo.InvariantCulture) + StringTable.epw(2071051878);
		}
		string text2 = candidate.Source.IsHidden ? StringTable.epw(2071051886) : string.Empty;
		selectionLabel.Text = text2 + text + StringTable.epw(2071051521) + candidate.Source.Name;
		propertyGrid.SelectedObject = new CustomTypeDescriptorAdapter(this, candidate);
	}

	private void OnSurfaceNodeMoved(object sender, EventArgs e)
	{
		// Ignored while busy or before a form is loaded.
		if (IsBusy() || formRoot == null || surface.movedNode == null)
		{
			return;
		}
		// A move adds the shared deltas to each movable selected node's stored position and keeps
		// its size; a missing position defaults to 0 and a missing size to 8. A resize applies
		// movedBounds to the dragged node alone.
		if (surface.movedAsGroup)
		{
			List<ConfigNode> list = new List<ConfigNode>(surface.selectedNodes);
			for (int i = 0; i < list.Count; i++)
			{
				ConfigNode node = list[i];
				if (IsMovable(node))
				{
					SetNodeBounds(node, node.GetIntAttribute(StringTable.epw(2071051792), 0) + surface.moveDeltaX, node.GetIntAttribute(StringTable.epw(2071051803), 0) + surface.moveDeltaY, node.GetIntAttribute(StringTable.epw(2071051789), 8), node.GetIntAttribute(StringTable.epw(2071051825), 8));
				}
			}
		}
		else
		{
			Rectangle bounds = surface.movedBounds;
			SetNodeBounds(surface.movedNode, bounds.X, bounds.Y, Math.Max(8, bounds.Width), Math.Max(8, bounds.Height));
		}
		// Only the preview and grid are refreshed; the tree structure is unchanged.
		CommitChange(false);
	}

	private void OnSurfaceNudged(object sender, EventArgs e)
	{
		// Nudges skip non-movable nodes and are not snapped to the grid; nothing is committed when
		// no node moved.
		if (IsBusy() || formRoot == null)
		{
			return;
		}
		bool flag = false;
		List<ConfigNode> list = new List<ConfigNode>(surface.selectedNodes);
		for (int i = 0; i < list.Count; i++)
		{
			ConfigNode node = list[i];
			if (IsMovable(node))
			{
				SetNodeBounds(node, node.GetIntAttribute(StringTable.epw(2071051792), 0) + surface.nudgeX, node.GetIntAttribute(StringTable.epw(2071051803), 0) + surface.nudgeY, node.GetIntAttribute(StringTable.epw(2071051789), 8), node.GetIntAttribute(StringTable.epw(2071051825), 8));
				flag = true;
			}
		}
		if (flag)
		{
			CommitChange(false);
		}
	}

	private void OnSurfaceItemDropped(object sender, EventArgs e)
	{
		// An unknown key is ignored.
		ControlSpec2 spec = ControlSpec2.FindByKey(surface.droppedType);
		if (spec != null)
		{
			AddComponent(spec, surface.dropPoint, false);
		}
	}

	private void AddComponent(ControlSpec2 spec, Point point, bool useDefaultLocation)
	{
		// Adds one component under the parent chosen by GetInsertParent. With a drop point, the
		// position is relative to the parent frame, snapped and clamped at 0: a drop at (131, 77)
		// onto a parent frame at (100, 50) gives (31, 27), stored as (32, 24).
		if (IsBusy() || designRoot == null || spec == null)
		{
			return;
		}
		ConfigNode parent = GetInsertParent(spec);
		// The default position is 8, 8 when useDefaultLocation is set or the parent has no frame.
		int num = 8;
		int num2 = 8;
		if (!useDefaultLocation)
		{
			Rectangle rectangle = surface.GetNodeBounds(parent);
			if (!rectangle.IsEmpty)
			{
				num = point.X - rectangle.X;
				num2 = point.Y - rectangle.Y;
			}
		}
		num = Math.Max(0, SnapToGrid(num));
		num2 = Math.Max(0, SnapToGrid(num2));
		// Name carries the palette type key and Description a fresh instance name, the same split
		// that GetNodeText displays.
		ConfigNode node = new ConfigNode
		{
			Name = spec.Key,
			Description = CreateUniqueName(spec.Key),
		};
		node.SetIntAttribute(StringTable.epw(2071051792), num);
		node.SetIntAttribute(StringTable.epw(2071051803), num2);
		node.SetIntAttribute(StringTable.epw(2071051789), spec.Width);
		node.SetIntAttribute(StringTable.epw(2071051825), spec.Height);
		// The spec's note is stored under the attribute that IsMovable reads, so it can decide
		// whether the new component can be dragged.
		if (spec.Note.Length > 0)
		{
			node.Attributes.Add(new ComponentField
			{
				Name = StringTable.epw(2071051845),
				Value = new ValueDescriptor
				{
					Kind = ValueTag.Ident,
					Label = spec.Note,
					IsEnabled = false,
				},
			});
		}
		// For six particular palette keys, one string attribute is initialised to the new instance
		// name.
		if (spec.Key == StringTable.epw(2071051814) || spec.Key == StringTable.epw(2071052191) || spec.Key == StringTable.epw(2071052173) || spec.Key == StringTable.epw(2071052221) || spec.Key == StringTable.epw(2071052200) || spec.Key == StringTable.epw(2071052248))
		{
			node.SetStringAttribute(StringTable.epw(2071052237), node.Description);
		}
		// RebuildTree selects the new node, and through AfterSelect the surface selects it too;
		// PushEdit comes last.
		AttachNode(parent, node);
		RebuildTree(node);
		PushEdit();
	}

	private ConfigNode GetInsertParent(ControlSpec2 spec)
	{
		// Picks the parent from the primary selection. A non-page type on a page container goes
		// into its first page, and a page goes onto the container itself. Anything goes into a
		// selected container, otherwise beside the selection; with nothing selected, into
		// designRoot. A page container with no page falls through to the later rules.
		ConfigNode selected = surface.primarySelection;
		bool isPage = spec.Key == StringTable.epw(2071052275);
		if (selected != null && IsPageContainer(selected) && !isPage)
		{
			ConfigNode page = FindFirstPage(selected);
			if (page != null)
			{
				return page;
			}
		}
		if (selected != null && isPage && IsPageContainer(selected))
		{
			return selected;
		}
		if (selected != null && IsContainer(selected))
		{
			return selected;
		}
		if (selected != null && selected.Parent != null)
		{
			return selected.Parent;
		}
		return designRoot;
	}

	private static bool IsPageContainer(ConfigNode node)
	{
		// Compares type names without the unit qualifier and ignoring case.
		return string.Equals(NameHelper.StripUnitQualifier(node.Name), StringTable.epw(2071052259), StringComparison.OrdinalIgnoreCase);
	}

	private static ConfigNode FindFirstPage(ConfigNode container)
	{
		for (int i = 0; i < container.Children.Count; i++)
		{
			if (string.Equals(NameHelper.StripUnitQualifier(container.Children[i].Name), StringTable.epw(2071052275), StringComparison.OrdinalIgnoreCase))
			{
				return container.Children[i];
			}
		}
		return null;
	}

	private bool IsContainer(ConfigNode node)
	{
		// designRoot counts as a container; other nodes do when their lowered, unqualified type
		// name is in a fixed set.
		if (node == null)
		{
			return false;
		}
		if (node == designRoot)
		{
			return true;
		}
		string text = NameHelper.StripUnitQualifier(node.Name).ToLowerInvariant();
		return text == StringTable.epw(2071052104) || text == StringTable.epw(2071052083) || text == StringTable.epw(2071052153) || text == StringTable.epw(2071052035) || text == StringTable.epw(2071052125) || text == StringTable.epw(2071052062) || text == StringTable.epw(2071050397) || text == StringTable.epw(2071052136) || text == StringTable.epw(2071052077);
	}

	private void AttachNode(ConfigNode parent, ConfigNode node)
	{
		// Adds the node to the design tree and keeps the form tree in step. With one shared root,
		// the node maps to itself. Otherwise a deep clone goes under the parent's form
		// counterpart, which GetFormNode creates when missing. IsHidden is cleared on each
		// attached node.
		node.IsHidden = false;
		node.Parent = parent;
		parent.Children.Add(node);
		if (designRoot == formRoot)
		{
			typeMap.entries[node] = node;
		}
		else
		{
			ConfigNode formParent = GetFormNode(parent);
			ConfigNode copy = DelphiFormReader.CloneForm(node);
			copy.Parent = formParent;
			formParent.Children.Add(copy);
			typeMap.entries[node] = copy;
		}
		formRoot.IsModified = true;
	}

	private void AlignSelection(AlignEdge edge)
	{
		// Aligns the other movable selected nodes to the anchor's edge or centre without changing
		// sizes. With anchor x 10 and width 100, a node of width 40 goes to 70 for Right and 40
		// for centre; halves truncate, so width 99 gives 39.
		ConfigNode anchor = surface.primarySelection;
		if (anchor == null || !IsMovable(anchor))
		{
			return;
		}
		int num = anchor.GetIntAttribute(StringTable.epw(2071051792), 0);
		int num2 = anchor.GetIntAttribute(StringTable.epw(2071051803), 0);
		int num3 = anchor.GetIntAttribute(StringTable.epw(2071051789), 8);
		int num4 = anchor.GetIntAttribute(StringTable.epw(2071051825), 8);
		bool flag = false;
		List<ConfigNode> list = new List<ConfigNode>(surface.selectedNodes);
		for (int i = 0; i < list.Count; i++)
		{
			ConfigNode node = list[i];
			if (node != anchor && IsMovable(node))
			{
				int num5 = node.GetIntAttribute(StringTable.epw(2071051792), 0);
				int num6 = node.GetIntAttribute(StringTable.epw(2071051803), 0);
				int width = node.GetIntAttribute(StringTable.epw(2071051789), 8);
				int height = node.GetIntAttribute(StringTable.epw(2071051825), 8);
				switch (edge)
				{
				case AlignEdge.Left:
					num5 = num;
					break;
				case AlignEdge.Right:
					num5 = num + num3 - width;
					break;
				case AlignEdge.HorizontalCenter:
					num5 = num + num3 / 2 - width / 2;
					break;
				case AlignEdge.Top:
					num6 = num2;
					break;
				case AlignEdge.Bottom:
					num6 = num2 + num4 - height;
					break;
				// The default branch handles the vertical centre.
				default:
					num6 = num2 + num4 / 2 - height / 2;
					break;
				}
				SetNodeBounds(node, num5, num6, width, height);
				flag = true;
			}
		}
		if (flag)
		{
			CommitChange(false);
		}
	}

	private void MatchSize(bool matchWidth, bool matchHeight)
	{
		// Copies the anchor's width, height or both to the other movable selected nodes; the
		// anchor itself need not be movable.
		ConfigNode anchor = surface.primarySelection;
		if (anchor == null)
		{
			return;
		}
		int num = anchor.GetIntAttribute(StringTable.epw(2071051789), 8);
		int num2 = anchor.GetIntAttribute(StringTable.epw(2071051825), 8);
		bool flag = false;
		List<ConfigNode> list = new List<ConfigNode>(surface.selectedNodes);
		for (int i = 0; i < list.Count; i++)
		{
			ConfigNode node = list[i];
			if (node != anchor && IsMovable(node))
			{
				SetNodeBounds(node, node.GetIntAttribute(StringTable.epw(2071051792), 0), node.GetIntAttribute(StringTable.epw(2071051803), 0), matchWidth ? num : node.GetIntAttribute(StringTable.epw(2071051789), 8), matchHeight ? num2 : node.GetIntAttribute(StringTable.epw(2071051825), 8));
				flag = true;
			}
		}
		if (flag)
		{
			CommitChange(false);
		}
	}

	private void ChangeZOrder(bool toFront)
	{
		// Moves each selected non-hidden node with a parent to the end of its parent's children
		// for toFront, or to the start otherwise.
		List<ConfigNode> list = new List<ConfigNode>();
		for (int i = 0; i < surface.selectedNodes.Count; i++)
		{
			ConfigNode item = surface.selectedNodes[i];
			if (!item.IsHidden && item.Parent != null)
			{
				list.Add(item);
			}
		}
		if (list.Count == 0)
		{
			return;
		}
		if (toFront)
		{
			for (int j = 0; j < list.Count; j++)
			{
				MoveInZOrder(list[j], true);
			}
		}
		else
		{
			// Sending to back walks the list from the end, so after repeated inserts at 0 the
			// nodes keep their selection order; bringing to front keeps that order by appending in
			// order.
			for (int num = list.Count - 1; num >= 0; num--)
			{
				MoveInZOrder(list[num], false);
			}
		}
		formRoot.IsModified = true;
		// RebuildTree re-renders and reselects the primary.
		ConfigNode selected = surface.primarySelection;
		RebuildTree(selected);
		PushEdit();
	}

	private void MoveInZOrder(ConfigNode node, bool toFront)
	{
		// The form counterpart is reordered too, when it is a different node.
		ReorderInParent(node, toFront);
		if (typeMap.entries.TryGetValue(node, out ConfigNode value) && value != node)
		{
			ReorderInParent(value, toFront);
		}
	}

	private static void ReorderInParent(ConfigNode node, bool toFront)
	{
		// Parentless nodes stay where they are.
		if (node.Parent != null)
		{
			node.Parent.Children.Remove(node);
			if (toFront)
			{
				node.Parent.Children.Add(node);
			}
			else
			{
				node.Parent.Children.Insert(0, node);
			}
		}
	}

	private void DeleteSelection()
	{
		// Removes each selected non-hidden node with a parent from the design tree, removes its
		// counterpart from the form tree, and drops its mapping.
		List<ConfigNode> list = new List<ConfigNode>();
		for (int i = 0; i < surface.selectedNodes.Count; i++)
		{
			ConfigNode item = surface.selectedNodes[i];
			if (!item.IsHidden && item.Parent != null)
			{
				list.Add(item);
			}
		}
		if (list.Count == 0)
		{
			return;
		}
		for (int j = 0; j < list.Count; j++)
		{
			ConfigNode node = list[j];
			node.Parent.Children.Remove(node);
			if (typeMap.entries.TryGetValue(node, out ConfigNode value) && value.Parent != null && value != node)
			{
				value.Parent.Children.Remove(value);
			}
			typeMap.entries.Remove(node);
		}
		formRoot.IsModified = true;
		// Rebuilding with designRoot selects the root item, which also moves the surface selection
		// to the root.
		RebuildTree(designRoot);
		PushEdit();
	}

	private void DuplicateSelection()
	{
		// Copies are offset by one grid step of at least 8 px, so each appears beside its
		// original.
		int num = Math.Max(8, surface.gridSize);
		List<ConfigNode> list = new List<ConfigNode>();
		List<ConfigNode> list2 = new List<ConfigNode>(surface.selectedNodes);
		for (int i = 0; i < list2.Count; i++)
		{
			ConfigNode node = list2[i];
			if (node.IsHidden || node.Parent == null)
			{
				continue;
			}
			ConfigNode copy = DelphiFormReader.CloneForm(node);
			HashSet<string> hashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			// Names are gathered again for each copy, after earlier copies were attached, so
			// copies never share a name: with Box1 and Box2 taken, the next copy of that type
			// becomes Box3.
			CollectNames(designRoot, hashSet);
			// The whole cloned subtree is renamed from its type names, not from its old names.
			AssignUniqueNames(copy, hashSet);
			copy.SetIntAttribute(StringTable.epw(2071051792), node.GetIntAttribute(StringTable.epw(2071051792), 0) + num);
			copy.SetIntAttribute(StringTable.epw(2071051803), node.GetIntAttribute(StringTable.epw(2071051803), 0) + num);
			// Cleared so that AttachNode gives the copy the original's parent, making it a
			// sibling.
			copy.Parent = null;
			AttachNode(node.Parent, copy);
			list.Add(copy);
		}
		if (list.Count != 0)
		{
			RebuildTree(list[list.Count - 1]);
			// Selects all copies and raises the selection event after the tree points at the last
			// one.
			surface.SelectNodes(list);
			PushEdit();
		}
	}

	private void SetNodeBounds(ConfigNode node, int x, int y, int w, int h)
	{
		// Writes position and size to the design node and to its form counterpart, which
		// GetFormNode creates when missing. Sizes are clamped to at least 1 here.
		node.SetIntAttribute(StringTable.epw(2071051792), x);
		node.SetIntAttribute(StringTable.epw(2071051803), y);
		node.SetIntAttribute(StringTable.epw(2071051789), Math.Max(1, w));
		node.SetIntAttribute(StringTable.epw(2071051825), Math.Max(1, h));
		ConfigNode formNode = GetFormNode(node);
		if (formNode != node)
		{
			formNode.SetIntAttribute(StringTable.epw(2071051792), x);
			formNode.SetIntAttribute(StringTable.epw(2071051803), y);
			formNode.SetIntAttribute(StringTable.epw(2071051789), Math.Max(1, w));
			formNode.SetIntAttribute(StringTable.epw(2071051825), Math.Max(1, h));
		}
		formRoot.IsModified = true;
	}

	internal void SetEntryValue(MatchCandidate candidate, ComponentField field, object value)
	{
		// Writes one edited value from the property grid. A non-negative Index edits one list
		// entry, otherwise the field's own value is edited. Parse errors throw from AssignValue
		// before anything else changes.
		if (!IsBusy() && candidate != null && field != null && formRoot != null)
		{
			AssignValue((candidate.Index < 0) ? field.Value : field.Value.Children[candidate.Index], value);
			if (candidate.Index >= 0 || candidate.Pattern != null)
			{
				// For list entries and collection items, IsEnabled is cleared on the owning
				// attribute's value.
				candidate.Target.Value.IsEnabled = false;
			}
			// The form node receives the whole owning attribute for entries and items, otherwise
			// the edited field itself.
			ComponentField changed = ((candidate.Index < 0 && candidate.Pattern == null) ? field : candidate.Target);
			ConfigNode formNode = GetFormNode(candidate.Source);
			if (formNode != candidate.Source)
			{
				DelphiFormReader.SetProperty(formNode, changed);
			}
			formRoot.IsModified = true;
			// Only the preview is re-rendered; the tree is not rebuilt.
			RenderPreview();
			PushEdit();
		}
	}

	private static void AssignValue(ValueDescriptor value, object input)
	{
		// Accepts either a typed value or a string, trimmed and parsed with the invariant culture:
		// " 42 " gives 42 and "1.5" gives 1.5 whatever the user's locale. Booleans go through
		// TryParseBool and sets through ParseSet; other kinds are stored as text.
		string text = input as string;
		switch (value.Kind)
		{
		case ValueTag.False:
		case ValueTag.True:
		{
			bool flag;
			if (input is bool)
			{
				flag = (bool)input;
			}
			else if (!TryParseBool(text, out flag))
			{
				throw new ArgumentException(LocalizedStrings.bqe());
			}
			AttributeValues.SetValue(value, flag);
			break;
		}
		case ValueTag.Int8:
		case ValueTag.Int16:
		case ValueTag.Int32:
		case ValueTag.Int64:
		{
			int number;
			if (input is int)
			{
				number = (int)input;
			}
			else if (!int.TryParse((text ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				throw new ArgumentException(LocalizedStrings.bqf());
			}
			AttributeValues.SetValue(value, number);
			break;
		}
		case ValueTag.Extended:
		case ValueTag.Single:
		case ValueTag.Currency:
		case ValueTag.Date:
		case ValueTag.Double:
		{
			double real;
			if (input is double)
			{
				real = (double)input;
			}
			else if (input is float)
			{
				real = (float)input;
			}
			else if (!double.TryParse((text ?? string.Empty).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out real))
			{
				throw new ArgumentException(LocalizedStrings.bqg());
			}
			AttributeValues.SetValue(value, real);
			break;
		}
		case ValueTag.Set:
			AttributeValues.SetValue(value, ParseSet(text ?? Convert.ToString(input, CultureInfo.InvariantCulture)));
			break;
		default:
			AttributeValues.SetValue(value, text ?? Convert.ToString(input, CultureInfo.InvariantCulture) ?? string.Empty);
			break;
		}
	}

	private ConfigNode GetFormNode(ConfigNode node)
	{
		// Returns the mapped counterpart, or formRoot for a parentless node. Otherwise the
		// counterparts of missing ancestors are created first, recursively, then a placeholder
		// with Index 1 and the node's Name and Description under them. Each is registered, so
		// later calls reuse it.
		if (typeMap.entries.TryGetValue(node, out ConfigNode value))
		{
			return value;
		}
		if (node.Parent == null)
		{
			return formRoot;
		}
		ConfigNode formParent = GetFormNode(node.Parent);
		value = new ConfigNode
		{
			Index = 1,
			Name = node.Name,
			Description = node.Description,
			Parent = formParent,
		};
		formParent.Children.Add(value);
		typeMap.entries[node] = value;
		return value;
	}

	private static bool IsMovable(ConfigNode node)
	{
		// Parentless nodes are not movable. The attribute is read with a default equal to the one
		// accepted value, so a missing or empty attribute also counts as movable.
		if (node == null || node.Parent == null)
		{
			return false;
		}
		string text = node.GetStringAttributeOr(StringTable.epw(2071051845), StringTable.epw(2071051849));
		return text.Length == 0 || string.Equals(text, StringTable.epw(2071051849), StringComparison.OrdinalIgnoreCase);
	}

	private int SnapToGrid(int value)
	{
		// Values pass through unchanged when snapping is off; otherwise they round to the nearest
		// multiple, with halves to even as in SnapDelta.
		int num = surface.gridSize;
		if (num <= 1)
		{
			return value;
		}
		return (int)Math.Round((double)value / (double)num) * num;
	}

	private void CommitChange(bool rebuildTree)
	{
		// With rebuildTree the tree is recreated, which also re-renders; otherwise only the
		// preview and property grid refresh.
		if (rebuildTree)
		{
			RebuildTree(surface.primarySelection);
		}
		else
		{
			RenderPreview();
			propertyGrid.Refresh();
		}
		PushEdit();
	}

	private void RebuildTree(ConfigNode select)
	{
		// CreateTreeNode refills nodeMap. The preview is rendered before the selection is set, so
		// the AfterSelect handler finds the new frames; a node missing from the new tree falls
		// back to the root item.
		nodeMap.Clear();
		objectTree.BeginUpdate();
		objectTree.Nodes.Clear();
		if (designRoot != null)
		{
			objectTree.Nodes.Add(CreateTreeNode(designRoot));
			objectTree.ExpandAll();
		}
		objectTree.EndUpdate();
		RenderPreview();
		if (select != null && nodeMap.TryGetValue(select, out TreeNode value))
		{
			objectTree.SelectedNode = value;
		}
		else if (objectTree.Nodes.Count > 0)
		{
			objectTree.SelectedNode = objectTree.Nodes[0];
		}
	}

	private void RenderPreview()
	{
		BitmapHolder holder = null;
		try
		{
			// Render errors are swallowed and leave a null preview, which the surface shows as
			// empty.
			holder = NameHelper.RenderForm(designRoot);
		}
		catch (Exception)
		{
			holder = null;
		}
		// The old preview is disposed after the new one is made, and the surface gets the same
		// reference. The scroll area adds 24 px for the 12 px margin on each side.
		if (preview != null)
		{
			preview.Dispose();
		}
		preview = holder;
		surface.previewSource = preview;
		surface.AutoScrollMinSize = ((preview != null && preview.Image != null) ? new Size(preview.Image.Width + 24, preview.Image.Height + 24) : Size.Empty);
		surface.Invalidate();
	}

	private string CreateUniqueName(string typeName)
	{
		// Numbers from 1 upward, checked against each Description in the design tree ignoring
		// case; one leading character is dropped when the type key starts with the given prefix.
		string text = typeName ?? StringTable.epw(2071050369);
		if (text.StartsWith(StringTable.epw(2071050423), StringComparison.Ordinal) && text.Length > 1)
		{
			text = text.Substring(1);
		}
		HashSet<string> hashSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		CollectNames(designRoot, hashSet);
		int num = 1;
		string text2;
		do
		{
			text2 = text + num.ToString(CultureInfo.InvariantCulture);
			num++;
		}
		while (hashSet.Contains(text2));
		return text2;
	}

	private static void AssignUniqueNames(ConfigNode node, HashSet<string> names)
	{
		// Depth-first; each new name is added to the set, so names within the subtree do not
		// collide either.
		if (node == null)
		{
			return;
		}
		string text = node.Name ?? StringTable.epw(2071050369);
		if (text.StartsWith(StringTable.epw(2071050423), StringComparison.Ordinal) && text.Length > 1)
		{
			text = text.Substring(1);
		}
		int num = 1;
		string text2;
		do
		{
			text2 = text + num.ToString(CultureInfo.InvariantCulture);
			num++;
		}
		while (names.Contains(text2));
		node.Description = text2;
		names.Add(text2);
		for (int i = 0; i < node.Children.Count; i++)
		{
			AssignUniqueNames(node.Children[i], names);
		}
	}

	private static void CollectNames(ConfigNode node, HashSet<string> names)
	{
		// Collects the non-empty Description values of the whole subtree.
		if (node == null)
		{
			return;
		}
		if (!string.IsNullOrEmpty(node.Description))
		{
			names.Add(node.Description);
		}
		for (int i = 0; i < node.Children.Count; i++)
		{
			CollectNames(node.Children[i], names);
		}
	}

	private void LoadIcons()
	{
		// Missing resources are skipped. Each image is copied into a new Bitmap because GDI+ needs
		// the source stream of an image loaded from it, and that stream is disposed here.
		string[] array = new string[13]
		{
			StringTable.epw(2071050431), StringTable.epw(2071050413), StringTable.epw(2071050461), StringTable.epw(2071050445), StringTable.epw(2071052035), StringTable.epw(2071050481), StringTable.epw(2071050470), StringTable.epw(2071050261), StringTable.epw(2071052062), StringTable.epw(2071050265),
			StringTable.epw(2071050292), StringTable.epw(2071052083), StringTable.epw(2071050279)
		};
		for (int i = 0; i < array.Length; i++)
		{
			using (Stream stream = typeof(DesignerForm).Assembly.GetManifestResourceStream(StringTable.epw(2071050324) + array[i] + StringTable.epw(2071050312)))
			{
				if (stream != null)
				{
					using (Image loaded = Image.FromStream(stream))
					{
						icons.Images.Add(array[i], new Bitmap(loaded));
					}
				}
			}
		}
	}

	private static string GetIconKey(string typeName)
	{
		// Maps a type name, unqualified and lowercased, to one of the loaded icon keys, with some
		// aliases sharing a key; other names get no icon.
		string text = NameHelper.StripUnitQualifier(typeName).ToLowerInvariant();
		if (text == StringTable.epw(2071050431) || text == StringTable.epw(2071050355) || text == StringTable.epw(2071050337))
		{
			return StringTable.epw(2071050431);
		}
		if (text == StringTable.epw(2071050413))
		{
			return StringTable.epw(2071050413);
		}
		if (text == StringTable.epw(2071050461))
		{
			return StringTable.epw(2071050461);
		}
		if (text == StringTable.epw(2071050445))
		{
			return StringTable.epw(2071050445);
		}
		if (text == StringTable.epw(2071052035))
		{
			return StringTable.epw(2071052035);
		}
		if (text == StringTable.epw(2071050481) || text == StringTable.epw(2071050652))
		{
			return StringTable.epw(2071050481);
		}
		if (text == StringTable.epw(2071050470))
		{
			return StringTable.epw(2071050470);
		}
		if (text == StringTable.epw(2071050261) || text == StringTable.epw(2071050638))
		{
			return StringTable.epw(2071050261);
		}
		if (text == StringTable.epw(2071052062) || text == StringTable.epw(2071052104))
		{
			return StringTable.epw(2071052062);
		}
		if (text == StringTable.epw(2071050265))
		{
			return StringTable.epw(2071050265);
		}
		if (text == StringTable.epw(2071050292))
		{
			return StringTable.epw(2071050292);
		}
		if (text == StringTable.epw(2071052083))
		{
			return StringTable.epw(2071052083);
		}
		if (text == StringTable.epw(2071050279) || text == StringTable.epw(2071050686))
		{
			return StringTable.epw(2071050279);
		}
		return string.Empty;
	}

	private static bool TryParseBool(string input, out bool result)
	{
		// Accepts the two literals that FormatLiteral writes for booleans, trimmed and ignoring
		// case, so displayed values parse back.
		if (string.Equals((input ?? string.Empty).Trim(), StringTable.epw(2071051597), StringComparison.OrdinalIgnoreCase))
		{
			result = true;
			return true;
		}
		if (string.Equals((input ?? string.Empty).Trim(), StringTable.epw(2071051632), StringComparison.OrdinalIgnoreCase))
		{
			result = false;
			return true;
		}
		result = false;
		return false;
	}

	private static List<string> ParseSet(string input)
	{
		// Strips one opening and one closing delimiter, the ones FormatLiteral writes around sets,
		// then splits on commas and drops blank items: "a, ,b" gives a and b, and blank input
		// gives an empty list.
		string text = (input ?? string.Empty).Trim();
		if (text.StartsWith(StringTable.epw(2071051902), StringComparison.Ordinal))
		{
			text = text.Substring(1);
		}
		if (text.EndsWith(StringTable.epw(2071051878), StringComparison.Ordinal))
		{
			text = text.Substring(0, text.Length - 1);
		}
		List<string> list = new List<string>();
		if (text.Trim().Length == 0)
		{
			return list;
		}
		string[] array = text.Split(new char[1]
		{
			','
		});
		foreach (string text2 in array)
		{
			string text3 = text2.Trim();
			if (text3.Length > 0)
			{
				list.Add(text3);
			}
		}
		return list;
	}

	internal static string FormatLiteral(ValueDescriptor value)
	{
		// Returns display text for a value; binary, list and collection values show a count
		// instead of content. Integers come from Offset and reals from Ratio.
		switch (value.Kind)
		{
		case ValueTag.True:
			return StringTable.epw(2071051597);
		case ValueTag.False:
			return StringTable.epw(2071051632);
		case ValueTag.Int8:
		case ValueTag.Int16:
		case ValueTag.Int32:
		case ValueTag.Int64:
			return value.Offset.ToString(CultureInfo.InvariantCulture);
		case ValueTag.Extended:
		case ValueTag.Single:
		case ValueTag.Currency:
		case ValueTag.Date:
		case ValueTag.Double:
			return value.Ratio.ToString(StringTable.epw(2071051620), CultureInfo.InvariantCulture);
		case ValueTag.String:
		case ValueTag.Ident:
		case ValueTag.LString:
		case ValueTag.WString:
		case ValueTag.Utf8String:
			return value.Label ?? string.Empty;
		case ValueTag.Set:
			return StringTable.epw(2071051902) + ((value.Names == null) ? string.Empty : string.Join(StringTable.epw(2071037266), value.Names.ToArray())) + StringTable.epw(2071051878);
		case ValueTag.Null:
		case ValueTag.Nil:
			return StringTable.epw(2071051611);
		case ValueTag.Binary:
			return StringTable.epw(2071045278) + ((value.Payload == null) ? 0 : value.Payload.Length).ToString(CultureInfo.InvariantCulture) + StringTable.epw(2071050659);
		case ValueTag.List:
			return StringTable.epw(2071045278) + ((value.Children == null) ? 0 : value.Children.Count).ToString(CultureInfo.InvariantCulture) + StringTable.epw(2071050705);
		case ValueTag.Collection:
			return StringTable.epw(2071045278) + ((value.Attributes == null) ? 0 : value.Attributes.Count).ToString(CultureInfo.InvariantCulture) + StringTable.epw(2071050705);
		default:
			return string.Empty;
		}
	}

	internal static bool IsSimpleValue(ValueDescriptor value)
	{
		// True for kinds edited as a single text value; null, binary, list, collection and other
		// kinds return false.
		switch (value.Kind)
		{
		case ValueTag.Int8:
		case ValueTag.Int16:
		case ValueTag.Int32:
		case ValueTag.Extended:
		case ValueTag.String:
		case ValueTag.Ident:
		case ValueTag.False:
		case ValueTag.True:
		case ValueTag.Set:
		case ValueTag.LString:
		case ValueTag.Single:
		case ValueTag.Currency:
		case ValueTag.Date:
		case ValueTag.WString:
		case ValueTag.Int64:
		case ValueTag.Utf8String:
		case ValueTag.Double:
			return true;
		default:
			return false;
		}
	}

	private void OnSurfaceDeleteRequested(object sender, EventArgs e)
	{
		DeleteSelection();
	}

	private void OnFindClick(object sender, EventArgs e)
	{
		TextFinder.FindInTreeWithTextSelector(FindForm(), objectTree, findOptions, false, node => GetNodeSearchText(node));
	}

	private void OnShowTextClick(object sender, EventArgs e)
	{
		ShowFormText();
	}

	private void OnSnapCheckedChanged(object sender, EventArgs e)
	{
		// Turning snapping off sets gridSize to 1, which disables the dots, drag snapping and
		// SnapToGrid in AddComponent; DuplicateSelection still offsets by 8.
		surface.gridSize = (snapButton.Checked ? 8 : 1);
		surface.showGrid = snapButton.Checked;
		surface.Invalidate();
	}

	private void OnAlignLeftClick(object sender, EventArgs e)
	{
		AlignSelection(AlignEdge.Left);
	}

	private void OnAlignCenterClick(object sender, EventArgs e)
	{
		AlignSelection(AlignEdge.HorizontalCenter);
	}

	private void OnAlignRightClick(object sender, EventArgs e)
	{
		AlignSelection(AlignEdge.Right);
	}

	private void OnAlignTopClick(object sender, EventArgs e)
	{
		AlignSelection(AlignEdge.Top);
	}

	private void OnAlignMiddleClick(object sender, EventArgs e)
	{
		AlignSelection(AlignEdge.VerticalCenter);
	}

	private void OnAlignBottomClick(object sender, EventArgs e)
	{
		AlignSelection(AlignEdge.Bottom);
	}

	private void OnSameWidthClick(object sender, EventArgs e)
	{
		MatchSize(true, false);
	}

	private void OnSameHeightClick(object sender, EventArgs e)
	{
		MatchSize(false, true);
	}

	private void OnSameSizeClick(object sender, EventArgs e)
	{
		MatchSize(true, true);
	}

	private void OnBringToFrontClick(object sender, EventArgs e)
	{
		ChangeZOrder(true);
	}

	private void OnSendToBackClick(object sender, EventArgs e)
	{
		ChangeZOrder(false);
	}

	private void OnDuplicateClick(object sender, EventArgs e)
	{
		DuplicateSelection();
	}

	private void OnDeleteClick(object sender, EventArgs e)
	{
		DeleteSelection();
	}
}
