/*
 * Draws a rendered form bitmap in a scrolling panel, with grid dots, selection outlines, resize
 * handles and snap guides. It turns mouse, keyboard and drag-drop input into selection changes and
 * edit requests. OnMouseDown picks a resize handle, a component to move or a marquee; OnMouseMove
 * rebuilds dragBounds in preview coordinates from the start frame and snaps it; OnMouseUp turns it
 * into a new selection or into position and size deltas. Nodes are not edited here: results go
 * into public fields such as movedBounds, moveDeltaX, nudgeX and droppedType, and an
 * EventArgs.Empty event tells the owning form to read them. Hit tests and outlines use the frames
 * of previewSource, and the first frame stands for the root.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public sealed partial class DesignerForm
{
	/// <summary>
	/// Поверхность превью: растр формы, сетка привязки, выделение рамкой,
	/// ручки изменения размера и перемещение компонентов.
	/// </summary>
	private sealed partial class DesignSurface : Panel
	{
		/// <summary>
		/// Snap step in preview pixels. A value of 1 or less turns off the grid dots in OnPaint and
		/// the grid part of SnapDragBounds, but guide snapping to other components still runs.
		/// </summary>
		public int gridSize = 8;
		public bool showGrid = true;
		/// <summary>
		/// Selected nodes in the order they were added. The owning form iterates this list directly
		/// for group moves, nudges, alignment and deletion.
		/// </summary>
		public readonly List<ConfigNode> selectedNodes = new List<ConfigNode>();
		/// <summary>
		/// Rendered bitmap plus the frame of each drawn node, replaced by the owning form on each
		/// render. While it is null, painting stops after the background and left presses are
		/// ignored.
		/// </summary>
		public BitmapHolder previewSource;
		/// <summary>
		/// Node that shows resize handles and anchors alignment and size matching in the form; it
		/// is set together with selectedNodes.
		/// </summary>
		public ConfigNode primarySelection;
		/// <summary>
		/// Result of the last finished move or resize, filled in by OnMouseUp just before nodeMoved
		/// is raised. When movedAsGroup is true, the drag was a move and moveDeltaX/moveDeltaY
		/// apply to the whole selection. Otherwise movedBounds holds the new parent-relative frame
		/// of movedNode alone.
		/// </summary>
		public ConfigNode movedNode;
		public Rectangle movedBounds;
		public bool movedAsGroup;
		public int moveDeltaX;
		public int moveDeltaY;
		/// <summary>
		/// Arrow-key step, set by OnKeyDown just before nudged is raised; for each key press one of
		/// the two is zero.
		/// </summary>
		public int nudgeX;
		public int nudgeY;
		/// <summary>
		/// Palette key and preview-coordinate drop point of the last accepted drop, read by the
		/// itemDropped subscriber.
		/// </summary>
		public string droppedType;
		public Point dropPoint;
		private ConfigNode dragNode;
		/// <summary>
		/// Frame of dragNode when the drag began. Each mouse move rebuilds the candidate from it,
		/// and grid snapping counts whole steps from it, so a component that starts off the grid
		/// keeps its offset: start X 13, dragged by 10, ends at 13 + 8 = 21.
		/// </summary>
		private Rectangle dragStartBounds = Rectangle.Empty;
		private Rectangle hoverBounds = Rectangle.Empty;
		private Point mouseDownPoint;
		/// <summary>
		/// Gesture in progress: None when idle, Select for a marquee, Move, or one of the resize
		/// edges and corners.
		/// </summary>
		private DragMode dragMode;
		/// <summary>
		/// Live rectangle in preview coordinates: the marquee while selecting, otherwise the
		/// clamped and snapped frame of dragNode.
		/// </summary>
		private Rectangle dragBounds;
		/// <summary>
		/// Becomes true once the marquee exceeds 3 px in width or height; a smaller drag counts as
		/// a click when the button is released.
		/// </summary>
		private bool marqueeMoved;
		/// <summary>
		/// Guide matches from the last SnapDragBounds call; OnPaint draws them, and BeginDrag and
		/// OnMouseUp clear them.
		/// </summary>
		private List<MatchInfo> guides = new List<MatchInfo>();
		/// <summary>
		/// Each of these is raised with EventArgs.Empty, so the details live in the public fields
		/// above.
		/// </summary>
		private EventHandler selectionChanged;
		private EventHandler nodeMoved;
		private EventHandler nudged;
		private EventHandler deleteRequested;
		private EventHandler itemDropped;

		public DesignSurface()
		{
			// Double buffering keeps the full repaint on every mouse move from flickering. TabStop
			// lets the panel take focus, so Delete and the arrow keys reach OnKeyDown.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			AutoScroll = true;
			BackColor = ThemeManager.GetWorkspaceColor();
			TabStop = true;
		}

		/// <summary>
		/// Paints back to front: bitmap, grid dots, then either the marquee alone or the selection
		/// outlines, handles and guide lines.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (previewSource == null || previewSource.Image == null)
			{
				return;
			}
			Point point = GetPreviewOrigin();
			e.Graphics.DrawImage(previewSource.Image, point.X, point.Y);
			// Draws one pixel per grid step, limited to the bitmap area: a 400 x 300 bitmap with
			// gridSize 8 gets 50 x 38 dots.
			if (showGrid && gridSize > 1)
			{
				using (Brush brush = new SolidBrush(Color.FromArgb(80, Color.Black)))
				{
					for (int i = 0; i < previewSource.Image.Height; i += gridSize)
					{
						for (int j = 0; j < previewSource.Image.Width; j += gridSize)
						{
							e.Graphics.FillRectangle(brush, point.X + j, point.Y + i, 1, 1);
						}
					}
				}
			}
			// While a marquee is open, only the dotted rectangle is drawn and the method returns,
			// so outlines and guides stay hidden until release.
			if (dragMode == DragMode.Select)
			{
				Rectangle rectangle = dragBounds;
				rectangle.Offset(point);
				using (Pen pen = new Pen(Color.Black)
				{
					DashStyle = DashStyle.Dot,
				})
				{
					// Subtracting 1 keeps a 1-px outline inside the rectangle, since DrawRectangle
					// covers width + 1 pixels. Max(0, ...) covers a marquee that still has zero
					// size.
					e.Graphics.DrawRectangle(pen, rectangle.X, rectangle.Y, Math.Max(0, rectangle.Width - 1), Math.Max(0, rectangle.Height - 1));
				}
				return;
			}
			// Only dragNode has a live frame during a move, so its offset from the start frame is
			// applied to the other selected nodes to preview the group move.
			int offsetX = ((dragMode == DragMode.Move) ? (dragBounds.X - dragStartBounds.X) : 0);
			int offsetY = ((dragMode == DragMode.Move) ? (dragBounds.Y - dragStartBounds.Y) : 0);
			for (int k = 0; k < selectedNodes.Count; k++)
			{
				// The dragged node uses the live dragBounds and the others use their rendered
				// frame; a node with no frame in the preview gets no outline.
				Rectangle rectangle2 = ((selectedNodes[k] == dragNode && dragMode != DragMode.None && dragMode != DragMode.Select) ? dragBounds : GetNodeBounds(selectedNodes[k]));
				if (rectangle2.IsEmpty)
				{
					continue;
				}
				if (dragMode == DragMode.Move && selectedNodes[k] != dragNode)
				{
					rectangle2.Offset(offsetX, offsetY);
				}
				rectangle2.Offset(point);
				using (Pen pen2 = new Pen(Color.DodgerBlue, 1f))
				{
					e.Graphics.DrawRectangle(pen2, rectangle2.X, rectangle2.Y, Math.Max(0, rectangle2.Width - 1), Math.Max(0, rectangle2.Height - 1));
				}
				// Handles are drawn only when idle and only on a movable primary selection. This
				// is the same condition OnMouseDown and GetCursorAt use to look for a handle under
				// the pointer.
				if (dragMode == DragMode.None && selectedNodes[k] == primarySelection && IsMovable(primarySelection))
				{
					Rectangle[] array = GetHandleRectangles(rectangle2);
					foreach (Rectangle rectangle3 in array)
					{
						e.Graphics.FillRectangle(Brushes.White, rectangle3);
						e.Graphics.DrawRectangle(Pens.DodgerBlue, rectangle3.X, rectangle3.Y, rectangle3.Width - 1, rectangle3.Height - 1);
					}
				}
			}
			GuideCalculator.DrawSnapLines(e.Graphics, guides, point);
		}

		/// <summary>
		/// Resolves a left press in priority order: a handle of the primary selection starts a
		/// resize, Shift toggles a component in the selection, a press on a movable component with
		/// a parent starts a move, and anything else opens a marquee.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			if (e.Button != MouseButtons.Left || previewSource == null)
			{
				return;
			}
			Point point = ToPreviewPoint(e.Location);
			if (primarySelection != null && IsMovable(primarySelection))
			{
				Rectangle rectangle = GetNodeBounds(primarySelection);
				// Handle rectangles are compared with the client-space mouse point, so the
				// preview-space frame is first shifted by the preview origin.
				rectangle.Offset(GetPreviewOrigin());
				DragMode mode = GetHandleAt(rectangle, e.Location);
				if (mode != DragMode.None)
				{
					BeginDrag(primarySelection, mode, e.Location);
					return;
				}
			}
			ConfigNode hit = HitTestNode(point);
			// Shift toggling needs a parent, so parentless nodes are never toggled, and it starts
			// no drag. Removing a node makes the last remaining one primary, or clears the primary
			// when none remain.
			if ((ModifierKeys & Keys.Shift) == Keys.Shift && hit != null && hit.Parent != null)
			{
				if (selectedNodes.Contains(hit))
				{
					selectedNodes.Remove(hit);
					primarySelection = ((selectedNodes.Count == 0) ? null : selectedNodes[selectedNodes.Count - 1]);
				}
				else
				{
					selectedNodes.Add(hit);
					primarySelection = hit;
				}
				RaiseSelectionChanged();
			}
			else if (hit != null && hit.Parent != null && IsMovable(hit))
			{
				// Pressing a node that is already selected keeps the whole selection so it can be
				// dragged as a group; pressing any other node replaces the selection.
				if (!selectedNodes.Contains(hit))
				{
					selectedNodes.Clear();
					selectedNodes.Add(hit);
				}
				primarySelection = hit;
				RaiseSelectionChanged();
				BeginDrag(hit, DragMode.Move, e.Location);
			}
			else
			{
				// Presses on parentless or non-movable nodes and on empty space land here.
				// OnMouseUp turns a marquee that never grew into a plain click selection.
				dragMode = DragMode.Select;
				marqueeMoved = false;
				mouseDownPoint = point;
				dragBounds = new Rectangle(point.X, point.Y, 0, 0);
			}
		}

		/// <summary>
		/// Idle moves only update the cursor. During a drag, the candidate frame is rebuilt from
		/// dragStartBounds and the total offset since the press, not from the previous move, so
		/// rounding never accumulates.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (dragMode == DragMode.None)
			{
				Cursor = GetCursorAt(e.Location);
				return;
			}
			Point point = ToPreviewPoint(e.Location);
			if (dragMode == DragMode.Select)
			{
				int num = Math.Min(mouseDownPoint.X, point.X);
				int num2 = Math.Min(mouseDownPoint.Y, point.Y);
				// Normalised so the rectangle can grow in any direction: pressed at (50, 40) and
				// now at (30, 60) gives (30, 40, 20, 20).
				dragBounds = new Rectangle(num, num2, Math.Abs(point.X - mouseDownPoint.X), Math.Abs(point.Y - mouseDownPoint.Y));
				marqueeMoved = dragBounds.Width > 3 || dragBounds.Height > 3;
				Invalidate();
				return;
			}
			int num3 = point.X - mouseDownPoint.X;
			int num4 = point.Y - mouseDownPoint.Y;
			Rectangle rectangle = dragStartBounds;
			if (dragMode == DragMode.Move)
			{
				rectangle.X += num3;
				rectangle.Y += num4;
			}
			else
			{
				if (dragMode == DragMode.Left || dragMode == DragMode.TopLeft || dragMode == DragMode.BottomLeft)
				{
					// The left edge may move right by at most Width - 8, so the right edge stays
					// put and the width stops at 8: width 30 dragged right by 40 moves X by 22.
					// Dragging left is not limited; the top edge follows the same rule below.
					int dx = Math.Min(num3, Math.Max(0, rectangle.Width - 8));
					rectangle.X += dx;
					rectangle.Width -= dx;
				}
				if (dragMode == DragMode.Right || dragMode == DragMode.TopRight || dragMode == DragMode.BottomRight)
				{
					rectangle.Width += num3;
				}
				if (dragMode == DragMode.Top || dragMode == DragMode.TopLeft || dragMode == DragMode.TopRight)
				{
					int dy = Math.Min(num4, Math.Max(0, rectangle.Height - 8));
					rectangle.Y += dy;
					rectangle.Height -= dy;
				}
				if (dragMode == DragMode.Bottom || dragMode == DragMode.BottomLeft || dragMode == DragMode.BottomRight)
				{
					rectangle.Height += num4;
				}
				// Right and bottom drags have no lower limit, so the minimum size of 8 is enforced
				// here.
				if (rectangle.Width < 8)
				{
					rectangle.Width = 8;
				}
				if (rectangle.Height < 8)
				{
					rectangle.Height = 8;
				}
			}
			// Snapping runs last, on the already clamped frame, and also refreshes the guides that
			// OnPaint draws.
			dragBounds = SnapDragBounds(rectangle);
			Invalidate();
		}

		/// <summary>
		/// Ends the gesture. A marquee becomes a new selection, while a move or resize is reported
		/// as deltas through nodeMoved and applied to the nodes by the owning form.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (dragMode == DragMode.None)
			{
				return;
			}
			if (dragMode == DragMode.Select)
			{
				dragMode = DragMode.None;
				// A marquee that never grew acts as a click. The topmost node under the press is
				// selected alone, which can be the root, or the selection is emptied when nothing
				// is hit.
				if (!marqueeMoved)
				{
					ConfigNode hit = HitTestNode(mouseDownPoint);
					selectedNodes.Clear();
					if (hit != null)
					{
						selectedNodes.Add(hit);
					}
					primarySelection = hit;
				}
				else
				{
					// Selects each node, other than the first frame's node, whose frame intersects
					// the marquee, once even if it has several frames. When none intersect, the
					// root becomes the primary and only selected node.
					selectedNodes.Clear();
					ConfigNode root = GetRootNode();
					if (previewSource != null)
					{
						for (int i = 0; i < previewSource.Frames.Count; i++)
						{
							ConfigNode frameNode = previewSource.Frames[i].Source;
							if (frameNode != root && !selectedNodes.Contains(frameNode) && dragBounds.IntersectsWith(previewSource.Frames[i].Bounds))
							{
								selectedNodes.Add(frameNode);
							}
						}
					}
					// The primary is the last node added, which is the one latest in drawing
					// order.
					primarySelection = ((selectedNodes.Count == 0) ? root : selectedNodes[selectedNodes.Count - 1]);
					if (primarySelection != null && !selectedNodes.Contains(primarySelection))
					{
						selectedNodes.Add(primarySelection);
					}
				}
				RaiseSelectionChanged();
				return;
			}
			ConfigNode node = dragNode;
			int num = dragBounds.X - dragStartBounds.X;
			int num2 = dragBounds.Y - dragStartBounds.Y;
			int num3 = dragBounds.Width - dragStartBounds.Width;
			int num4 = dragBounds.Height - dragStartBounds.Height;
			bool moved = dragMode == DragMode.Move;
			// Drag state is reset before nodeMoved is raised, so the subscriber sees an idle
			// surface with no guides; a drag that ends where it began raises nothing.
			dragMode = DragMode.None;
			dragNode = null;
			guides.Clear();
			if (node != null && (num != 0 || num2 != 0 || num3 != 0 || num4 != 0))
			{
				movedNode = node;
				movedAsGroup = moved;
				moveDeltaX = num;
				moveDeltaY = num2;
				// The deltas are added to the stored position and size attributes, the ones
				// SetNodeBounds writes, rather than to the frame. Frames are in preview
				// coordinates, while these attributes are relative to the parent. A missing size
				// falls back to the start frame, and sizes stay at least 8.
				movedBounds = new Rectangle(node.GetIntAttribute(StringTable.epw(2071051792), 0) + num, node.GetIntAttribute(StringTable.epw(2071051803), 0) + num2, Math.Max(8, node.GetIntAttribute(StringTable.epw(2071051789), dragStartBounds.Width) + num3), Math.Max(8, node.GetIntAttribute(StringTable.epw(2071051825), dragStartBounds.Height) + num4));
				if (nodeMoved != null)
				{
					nodeMoved(this, EventArgs.Empty);
				}
			}
			Invalidate();
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter(e);
			// Only data carrying the format that OnDragDrop reads is accepted, and only as a copy.
			e.Effect = ((!e.Data.GetDataPresent(StringTable.epw(2071052018))) ? DragDropEffects.None : DragDropEffects.Copy);
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);
			e.Effect = ((!e.Data.GetDataPresent(StringTable.epw(2071052018))) ? DragDropEffects.None : DragDropEffects.Copy);
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop(e);
			if (e.Data.GetDataPresent(StringTable.epw(2071052018)))
			{
				droppedType = e.Data.GetData(StringTable.epw(2071052018)) as string;
				// Screen coordinates from the event are converted to client and then to preview
				// coordinates; the form picks the parent and grid position.
				dropPoint = ToPreviewPoint(PointToClient(new Point(e.X, e.Y)));
				if (itemDropped != null)
				{
					itemDropped(this, EventArgs.Empty);
				}
			}
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Arrow keys would otherwise move focus to another control; marking them as input keys
			// delivers them to OnKeyDown.
			switch (keyData & Keys.KeyCode)
			{
			case Keys.Left:
			case Keys.Right:
			case Keys.Up:
			case Keys.Down:
				return true;
			default:
				return base.IsInputKey(keyData);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Delete only asks the form to remove the selection. Arrow keys set a nudge of 1 px,
			// or 8 px with Shift, and any other key returns without being marked handled.
			if (e.KeyCode == Keys.Delete)
			{
				if (deleteRequested != null)
				{
					deleteRequested(this, EventArgs.Empty);
				}
				e.Handled = true;
				return;
			}
			int num = (((e.Modifiers & Keys.Shift) == Keys.Shift) ? 8 : 1);
			int num2 = 0;
			int num3 = 0;
			if (e.KeyCode == Keys.Left)
			{
				num2 = -num;
			}
			else if (e.KeyCode == Keys.Right)
			{
				num2 = num;
			}
			else if (e.KeyCode == Keys.Up)
			{
				num3 = -num;
			}
			else
			{
				if (e.KeyCode != Keys.Down)
				{
					return;
				}
				num3 = num;
			}
			nudgeX = num2;
			nudgeY = num3;
			if (nudged != null)
			{
				nudged(this, EventArgs.Empty);
			}
			e.Handled = true;
		}

		public void AddSelectionChangedHandler(EventHandler handler)
		{
			// Subscriptions accumulate, so adding the same handler twice runs it twice.
			selectionChanged += handler;
		}

		public void AddNodeMovedHandler(EventHandler handler)
		{
			nodeMoved += handler;
		}

		public void AddNudgedHandler(EventHandler handler)
		{
			nudged += handler;
		}

		public void AddDeleteRequestedHandler(EventHandler handler)
		{
			deleteRequested += handler;
		}

		public void AddItemDroppedHandler(EventHandler handler)
		{
			itemDropped += handler;
		}

		/// <summary>
		/// Selects one node (or none) from outside, without raising the selection event.
		/// </summary>
		public void SelectNode(ConfigNode node)
		{
			// The tree's AfterSelect handler calls this, so leaving out selectionChanged keeps the
			// change from being pushed back to the tree; only a repaint follows.
			selectedNodes.Clear();
			if (node != null)
			{
				selectedNodes.Add(node);
			}
			primarySelection = node;
			Invalidate();
		}

		/// <summary>
		/// Selects the nodes; the last one becomes the primary selection.
		/// </summary>
		public void SelectNodes(List<ConfigNode> nodes)
		{
			selectedNodes.Clear();
			// The entries are copied, so the caller's list can change afterwards; an empty list
			// clears the primary selection.
			selectedNodes.AddRange(nodes);
			primarySelection = (nodes.Count == 0) ? null : nodes[nodes.Count - 1];
			RaiseSelectionChanged();
		}

		private void RaiseSelectionChanged()
		{
			if (selectionChanged != null)
			{
				selectionChanged(this, EventArgs.Empty);
			}
			Invalidate();
		}

		/// <summary>
		/// The preview is drawn inside a 12 px margin and scrolls with the panel.
		/// </summary>
		private Point GetPreviewOrigin()
		{
			// AutoScrollPosition is zero or negative, so scrolling right or down moves the origin
			// left or up.
			return new Point(12 + AutoScrollPosition.X, 12 + AutoScrollPosition.Y);
		}

		/// <summary>
		/// Client coordinates to preview coordinates.
		/// </summary>
		private Point ToPreviewPoint(Point point)
		{
			Point origin = GetPreviewOrigin();
			// Unscrolled, client point (20, 30) maps to preview point (8, 18).
			return new Point(point.X - origin.X, point.Y - origin.Y);
		}

		/// <summary>
		/// The node's frame in preview coordinates, or an empty rectangle when it is not drawn.
		/// </summary>
		public Rectangle GetNodeBounds(ConfigNode node)
		{
			// Searches the frames in order, so a node drawn more than once reports its first
			// frame.
			if (previewSource != null && node != null)
			{
				for (int i = 0; i < previewSource.Frames.Count; i++)
				{
					if (previewSource.Frames[i].Source == node)
					{
						return previewSource.Frames[i].Bounds;
					}
				}
			}
			return Rectangle.Empty;
		}

		private ConfigNode GetRootNode()
		{
			return (previewSource == null || previewSource.Frames.Count == 0) ? null : previewSource.Frames[0].Source;
		}

		/// <summary>
		/// The topmost node at a preview point: frames are in drawing order, so the last hit wins.
		/// </summary>
		private ConfigNode HitTestNode(Point point)
		{
			if (previewSource != null)
			{
				// Searches from the end, so that among overlapping frames the one drawn last wins.
				for (int i = previewSource.Frames.Count - 1; i >= 0; i--)
				{
					if (previewSource.Frames[i].Bounds.Contains(point))
					{
						return previewSource.Frames[i].Source;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The eight 6 x 6 handles, in the order of handleModes.
		/// </summary>
		private static Rectangle[] GetHandleRectangles(Rectangle rectangle)
		{
			// Right and Bottom lie one pixel past the frame, hence -4 on those sides against -3 on
			// the left and top. This centres each 6 px handle on an edge pixel: frame (10, 10, 40,
			// 20) puts corner handles at x 7 and 46, y 7 and 26.
			int left = rectangle.Left - 3;
			int centerX = rectangle.Left + rectangle.Width / 2 - 3;
			int right = rectangle.Right - 4;
			int top = rectangle.Top - 3;
			int centerY = rectangle.Top + rectangle.Height / 2 - 3;
			int bottom = rectangle.Bottom - 4;
			return new Rectangle[8]
			{
				new Rectangle(left, top, 6, 6),
				new Rectangle(centerX, top, 6, 6),
				new Rectangle(right, top, 6, 6),
				new Rectangle(right, centerY, 6, 6),
				new Rectangle(right, bottom, 6, 6),
				new Rectangle(centerX, bottom, 6, 6),
				new Rectangle(left, bottom, 6, 6),
				new Rectangle(left, centerY, 6, 6)
			};
		}

		/// <summary>
		/// Index i here must match index i in GetHandleRectangles, because GetHandleAt maps one to
		/// the other.
		/// </summary>
		private static readonly DragMode[] handleModes = new DragMode[8]
		{
			DragMode.TopLeft, DragMode.Top, DragMode.TopRight, DragMode.Right, DragMode.BottomRight, DragMode.Bottom, DragMode.BottomLeft, DragMode.Left
		};

		/// <summary>
		/// The resize handle under a client point, both in client coordinates; None when no handle
		/// is hit.
		/// </summary>
		private static DragMode GetHandleAt(Rectangle rectangle, Point point)
		{
			// The first match wins, so when a frame is small enough for handles to overlap,
			// earlier entries in the array take precedence.
			Rectangle[] handles = GetHandleRectangles(rectangle);
			for (int i = 0; i < handles.Length; i++)
			{
				if (handles[i].Contains(point))
				{
					return handleModes[i];
				}
			}
			return DragMode.None;
		}

		private void BeginDrag(ConfigNode node, DragMode mode, Point point)
		{
			// The point arrives in client coordinates and is stored in preview coordinates,
			// matching what OnMouseMove subtracts. dragBounds starts equal to the start frame, so
			// OnPaint has a frame before the first move.
			dragNode = node;
			dragMode = mode;
			mouseDownPoint = ToPreviewPoint(point);
			dragStartBounds = GetNodeBounds(node);
			dragBounds = dragStartBounds;
			guides.Clear();
			Invalidate();
		}

		/// <summary>
		/// Uses the same precedence as OnMouseDown, so the cursor shows what a press would do: a
		/// resize arrow over a handle, a move cursor over a movable node with a parent, otherwise
		/// the default.
		/// </summary>
		private Cursor GetCursorAt(Point point)
		{
			if (primarySelection != null && IsMovable(primarySelection))
			{
				Rectangle rectangle = GetNodeBounds(primarySelection);
				rectangle.Offset(GetPreviewOrigin());
				switch (GetHandleAt(rectangle, point))
				{
				case DragMode.Left:
				case DragMode.Right:
					return Cursors.SizeWE;
				case DragMode.Top:
				case DragMode.Bottom:
					return Cursors.SizeNS;
				case DragMode.TopLeft:
				case DragMode.BottomRight:
					return Cursors.SizeNWSE;
				case DragMode.TopRight:
				case DragMode.BottomLeft:
					return Cursors.SizeNESW;
				}
			}
			ConfigNode hit = HitTestNode(ToPreviewPoint(point));
			return (hit != null && hit.Parent != null && IsMovable(hit)) ? Cursors.SizeAll : Cursors.Default;
		}

		/// <summary>
		/// Snaps the dragged rectangle: the edges being dragged move by whole grid steps from where
		/// they started, then snap to the edges of the other components within 6 px, which gives the
		/// guide lines to draw.
		/// </summary>
		private Rectangle SnapDragBounds(Rectangle rectangle)
		{
			bool move = dragMode == DragMode.Move;
			// These flags tell guide snapping which edges may move; a move frees all four.
			bool left = move || dragMode == DragMode.Left || dragMode == DragMode.TopLeft || dragMode == DragMode.BottomLeft;
			bool right = move || dragMode == DragMode.Right || dragMode == DragMode.TopRight || dragMode == DragMode.BottomRight;
			bool top = move || dragMode == DragMode.Top || dragMode == DragMode.TopLeft || dragMode == DragMode.TopRight;
			bool bottom = move || dragMode == DragMode.Bottom || dragMode == DragMode.BottomLeft || dragMode == DragMode.BottomRight;
			if (gridSize > 1)
			{
				// A move snaps only the position and keeps the size, while a resize snaps each
				// edge from its start. With gridSize 8 and start (13, 13, 40, 24), a right edge
				// dragged by 11 moves round(11 / 8) = 1 step, giving width 48.
				int x = dragStartBounds.X + SnapDelta(rectangle.X - dragStartBounds.X);
				int y = dragStartBounds.Y + SnapDelta(rectangle.Y - dragStartBounds.Y);
				int width = move ? rectangle.Width : Math.Max(8, dragStartBounds.Right + SnapDelta(rectangle.Right - dragStartBounds.Right) - x);
				int height = move ? rectangle.Height : Math.Max(8, dragStartBounds.Bottom + SnapDelta(rectangle.Bottom - dragStartBounds.Bottom) - y);
				rectangle = new Rectangle(x, y, width, height);
			}
			List<HitRegion> regions = new List<HitRegion>();
			if (previewSource != null)
			{
				for (int i = 0; i < previewSource.Frames.Count; i++)
				{
					ConfigNode node = previewSource.Frames[i].Source;
					// Snap targets exclude the dragged node and, during a move, the rest of the
					// selection, which travels with it; the dragged node's parent is flagged
					// through IsActive.
					if (node != dragNode && !(move && selectedNodes.Contains(node)))
					{
						regions.Add(new HitRegion { Bounds = previewSource.Frames[i].Bounds, IsActive = dragNode != null && node == dragNode.Parent });
					}
				}
			}
			return GuideCalculator.SnapRectWithOptions(rectangle, false, regions, left, right, top, bottom, out guides);
		}

		private int SnapDelta(int delta)
		{
			// Math.Round rounds halves to even: with gridSize 8, deltas of 12 and 4 give 16 and 0,
			// and -12 gives -16.
			return (int)Math.Round((double)delta / gridSize) * gridSize;
		}
	}
}
