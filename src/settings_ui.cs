/*
 * Holds several lazy sequences and an indexed collection. The enumerator classes share one
 * pattern: an instance created in state -2 serves as the enumerable. Its first GetEnumerator call
 * on the creating thread switches it to 0 and reuses it; otherwise a fresh instance is built, and
 * the argument fields are copied into working fields. MoveNext does its setup in state 0 and
 * stores its position and a positive state before each yield. Enumerators that hold an inner
 * enumerator use state -3 while it is live. OrderedItemList keeps TextBlock items in a balanced
 * tree whose nodes carry subtree counts and summed lengths, so both an index and a length-based
 * position can be found by walking down the tree. ItemStack is a linked stack whose copies share
 * nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

public static partial class FileSearch {
    private sealed partial class FileEnumerator : IEnumerable<string>, IEnumerable, IEnumerator<string>, IDisposable, IEnumerator
    {
        /// <summary>
        /// num is the starting state. GetEnumerator creates copies with 0, and only an instance
        /// still in state -2 can be reused as its own enumerator.
        /// </summary>
        [DebuggerHidden]
        public FileEnumerator(int num)
        {
            this.state = num;
            this.initialThreadId = Environment.CurrentManagedThreadId;
        }

        [DebuggerHidden]
        void System.IDisposable.Dispose()
        {
            // Only states -3 and 1 have a live directory enumerator to release, so only they need
            // cleanup. State 2, the single-file case, has none. StopEnumeration also sets state
            // -1, so later MoveNext calls return false.
            int num = this.state;
            if (num == -3 || num == 1)
            {
                try
                {
                }
                finally
                {
                    this.StopEnumeration();
                }
            }
        }

        bool IEnumerator.MoveNext()
        {
            // If the inner enumerator or IsSupportedFile throws, the catch below disposes this
            // enumerator, which releases the directory listing. It then rethrows the original
            // exception.
            try
            {
                switch (this.state)
                {
                    case 0:
                        this.state = -1;
                        // A null or empty path gives an empty sequence.
                        if (string.IsNullOrEmpty(this.path))
                        {
                            return false;
                        }
                        // A path that is not an existing directory is treated as a single file. It
                        // is yielded once if supported, and state 2 makes the next call end the
                        // sequence.
                        if (!Directory.Exists(this.path))
                        {
                            if (!FileSearch.IsSupportedFile(this.path))
                            {
                                return false;
                            }
                            this.currentFile = this.path;
                            this.state = 2;
                            return true;
                        }
                        IEnumerable<string> enumerable;
                        // IO and access errors raised while opening the listing end the sequence
                        // with no items instead of throwing. Directory.EnumerateFiles with only a
                        // path lists the files directly in that directory, not in subdirectories.
                        try
                        {
                            enumerable = Directory.EnumerateFiles(this.path);
                        }
                        catch (IOException)
                        {
                            return false;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            return false;
                        }
                        this.filesEnumerator = enumerable.GetEnumerator();
                        // -3 marks filesEnumerator as live, so Dispose and the outer catch know it
                        // must be released.
                        this.state = -3;
                        break;
                    case 1:
                        this.state = -3;
                        break;
                    case 2:
                        this.state = -1;
                        return false;
                    default:
                        return false;
                }
                // Unsupported files are skipped. Each supported one is yielded with state 1, which
                // resumes this same loop on the next call.
                while (this.filesEnumerator.MoveNext())
                {
                    string text = this.filesEnumerator.Current;
                    if (!FileSearch.IsSupportedFile(text))
                    {
                        continue;
                    }
                    this.currentFile = text;
                    this.state = 1;
                    return true;
                }
                // When the listing is exhausted, the inner enumerator is disposed and dropped, and
                // the state becomes -1.
                this.StopEnumeration();
                this.filesEnumerator = null;
                return false;
            }
            catch
            {
                ((IDisposable)this).Dispose();
                throw;
            }
        }

        private void StopEnumeration()
        {
            this.state = -1;
            if (this.filesEnumerator != null)
            {
                this.filesEnumerator.Dispose();
            }
        }

        string IEnumerator<string>.Current
        {
            [DebuggerHidden]
            get
            {
                return this.currentFile;
            }
        }

        [DebuggerHidden]
        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }

        object IEnumerator.Current
        {
            [DebuggerHidden]
            get
            {
                return this.currentFile;
            }
        }

        [DebuggerHidden]
        IEnumerator<string> IEnumerable<string>.GetEnumerator()
        {
            FileEnumerator result;
            // The reuse check requires both the -2 state and the creating thread. Otherwise two
            // callers could share one cursor.
            if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId)
            {
                this.state = 0;
                result = this;
            }
            else
            {
                result = new FileEnumerator(0);
            }
            // path is set from pathArgument in both branches, so every enumeration starts from the
            // same argument.
            result.path = this.pathArgument;
            return result;
        }

        [DebuggerHidden]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<string>)this).GetEnumerator();
        }
    }
}

internal sealed partial class OrderedItemList : IList<TextBlock>, ICollection<TextBlock>, IEnumerable<TextBlock>, IEnumerable
{
    /// <summary>
    /// Items are stored in this tree in list order. Each node's Value holds the item, its subtree's
    /// item count and its subtree's summed length, which NodeComparer keeps up to date. The walks
    /// below treat node.Parent as the left subtree, node.Next as the right subtree and
    /// node.Previous as the node above.
    /// </summary>
    private readonly BalancedTree<OrderedItemList.TreeNodeValue, OrderedItemList.NodeComparer> tree;

    public OrderedItemList()
    {
        this.tree = new BalancedTree<OrderedItemList.TreeNodeValue, OrderedItemList.NodeComparer>(default(OrderedItemList.NodeComparer));
        // Clear leaves one empty item, so a new list has Count 1 and TotalLength 0 rather than
        // being empty.
        this.Clear();
    }

    private TreeNode2<OrderedItemList.TreeNodeValue> NodeAt(int num)
    {
        // Valid indexes run from 0 to Count - 1. Anything else throws ArgumentOutOfRangeException.
        if (num < 0 || num >= this.tree.Count)
        {
            throw new ArgumentOutOfRangeException(StringTable.Get(2070974442), num, StringTable.Get(2070974237) + (this.tree.Count - 1));
        }
        TreeNode2<OrderedItemList.TreeNodeValue> node = this.tree.Root;
        // The walk goes left while the index falls inside the left subtree. Otherwise it subtracts
        // the left subtree's count; if the index is then 0 the current node is the answer, and if
        // not it subtracts one more for the current node and goes right. Example: with 2 items on
        // the left, index 3 becomes 1 here and then 0 in the right subtree.
        for (; ; )
        {
            if (node.Parent != null && num < node.Parent.Value.SubtreeCount)
            {
                node = node.Parent;
            }
            else
            {
                if (node.Parent != null)
                {
                    num -= node.Parent.Value.SubtreeCount;
                }
                if (num == 0)
                {
                    break;
                }
                num--;
                node = node.Next;
            }
        }
        return node;
    }

    internal static int GetIndex(TreeNode2<OrderedItemList.TreeNodeValue> node)
    {
        // The result counts the items before node in list order. It starts with node's own left
        // subtree. Then, for each step up where node is the right child, it adds the left subtree
        // of the node above plus that node itself.
        int num = (node.Parent != null) ? node.Parent.Value.SubtreeCount : 0;
        while (node.Previous != null)
        {
            if ((object)node == (object)node.Previous.Next)
            {
                if (node.Previous.Parent != null)
                {
                    num += node.Previous.Parent.Value.SubtreeCount;
                }
                num++;
            }
            node = node.Previous;
        }
        return num;
    }

    private TreeNode2<OrderedItemList.TreeNodeValue> NodeAtPosition(int num)
    {
        // Positions run from 0 to TotalLength inclusive. The upper end is allowed so that a
        // position just past the last item still resolves.
        if (num < 0 || num > this.TotalLength())
        {
            throw new ArgumentOutOfRangeException(StringTable.Get(2070974266), num, StringTable.Get(2070974253) + this.TotalLength());
        }
        // A position equal to the total length maps to the last item, because the walk below would
        // never find an item for it. This case throws when the tree has no root.
        if (num == this.TotalLength())
        {
            if (this.tree.Root == null)
            {
                throw new InvalidOperationException(StringTable.Get(2070974283));
            }
            return this.tree.Root.FindLast();
        }
        else
        {
            TreeNode2<OrderedItemList.TreeNodeValue> node = this.tree.Root;
            // The walk subtracts the left subtree's length and then the current item's length. The
            // first item that makes the position negative contains it. Example: with items of
            // lengths 3 and 4, positions 0 to 2 give the first item and 3 to 6 give the second.
            // Items of length 0 are never chosen here.
            for (; ; )
            {
                if (node.Parent != null && num < node.Parent.Value.SubtreeLength)
                {
                    node = node.Parent;
                }
                else
                {
                    if (node.Parent != null)
                    {
                        num -= node.Parent.Value.SubtreeLength;
                    }
                    num -= node.Value.Item.GetTotalLength();
                    if (num < 0)
                    {
                        break;
                    }
                    node = node.Next;
                }
            }
            return node;
        }
    }

    internal static int GetPosition(TreeNode2<OrderedItemList.TreeNodeValue> node)
    {
        // Works like GetIndex but sums lengths instead of counts, giving the total length of all
        // items before node.
        int num = (node.Parent != null) ? node.Parent.Value.SubtreeLength : 0;
        while (node.Previous != null)
        {
            if ((object)node == (object)node.Previous.Next)
            {
                if (node.Previous.Parent != null)
                {
                    num += node.Previous.Parent.Value.SubtreeLength;
                }
                num += node.Previous.Value.Item.GetTotalLength();
            }
            node = node.Previous;
        }
        return num;
    }

    /// <summary>
    /// The argument is a position, not an index. Use the indexer to get an item by index.
    /// </summary>
    public TextBlock ItemAt(int num)
    {
        return this.NodeAtPosition(num).Value.Item;
    }

    public int TotalLength()
    {
        if (this.tree.Root != null)
        {
            return this.tree.Root.Value.SubtreeLength;
        }
        return 0;
    }

    public void MoveItem(TextBlock item, int startIndex)
    {
        if (item == null)
        {
            throw new ArgumentNullException(StringTable.Get(2070972546));
        }
        // The node comes from the cursor stored on the item, so no search is needed. After
        // startIndex is stored as the item's total length, UpdateNode recomputes the counts of
        // this node and every node above it. Without that refresh, SubtreeLength sums go stale and
        // position lookups go wrong.
        TreeNode2<OrderedItemList.TreeNodeValue> node = item.Cursor.Inner.node;
        item.SetTotalLength(startIndex);
        OrderedItemList.NodeComparer comparer = default(OrderedItemList.NodeComparer);
        comparer.UpdateNode(node);
    }

    public void RemoveItem(TextBlock item)
    {
        this.tree.Remove(item.Cursor.Inner);
    }

    /// <summary>
    /// The new item has total length startIndex and copies the break length of item. It is placed
    /// directly after item in list order, and its cursor points at its own node. The length of item
    /// itself is not changed.
    /// </summary>
    public TextBlock CloneItemAt(TextBlock item, int startIndex)
    {
        TextBlock clone = new TextBlock();
        clone.SetTotalLength(startIndex);
        clone.SetBreakLength(item.GetBreakLength());
        clone.Cursor = this.InsertItemAfter(item.Cursor.Inner.node, clone);
        return clone;
    }

    private OrderedItemList.OrderedItemListEnumerator InsertItemAfter(TreeNode2<OrderedItemList.TreeNodeValue> node, TextBlock item)
    {
        TreeNode2<OrderedItemList.TreeNodeValue> newNode = new TreeNode2<OrderedItemList.TreeNodeValue>(new OrderedItemList.TreeNodeValue(item));
        // With no right subtree, the new node can go directly after node. Otherwise it is inserted
        // before the node that FindRoot returns from node.Next.
        if (node.Next == null)
        {
            this.tree.InsertAfter(node, newNode);
        }
        else
        {
            this.tree.InsertBefore(node.Next.FindRoot(), newNode);
        }
        // The returned cursor is stored as the item's Cursor. MoveItem, RemoveItem and CloneItemAt
        // use it to find the node.
        return new OrderedItemList.OrderedItemListEnumerator(new NodeEnumerator<OrderedItemList.TreeNodeValue>(newNode));
    }

    public int Count
    {
        get
        {
            return this.tree.Count;
        }
    }

    public TextBlock this[int index]
    {
        get
        {
            return this.NodeAt(index).Value.Item;
        }
        set
        {
            // Through IList the collection is read-only. Items change only through Clear,
            // MoveItem, RemoveItem and CloneItemAt.
            throw new NotSupportedException();
        }
    }

    bool ICollection<TextBlock>.IsReadOnly
    {
        get
        {
            return true;
        }
    }

    public int IndexOf(TextBlock item)
    {
        // The item's line number is taken as its candidate index, and the item at that index is
        // checked by identity. Any item whose line number does not match its place in this list
        // gets -1.
        int num = item.GetLineNumber();
        if (num < 0 || num >= this.Count || (object)item != (object)this[num])
        {
            return -1;
        }
        return num;
    }

    void IList<TextBlock>.RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    public void Clear()
    {
        // The list is never left empty. It is reset to a single item with lengths 0 whose cursor
        // points at index 0.
        this.tree.Clear();
        TextBlock item = new TextBlock();
        item.SetTotalLength(0);
        item.SetBreakLength(0);
        this.tree.Add(new OrderedItemList.TreeNodeValue(item));
        item.Cursor = this.GetEnumeratorAt(0);
    }

    public bool Contains(TextBlock item)
    {
        return this.IndexOf(item) >= 0;
    }

    public void CopyTo(TextBlock[] items, int arrayIndex)
    {
        if (items == null)
        {
            throw new ArgumentNullException(StringTable.Get(2070972597));
        }
        // Items are copied in list order, starting at arrayIndex. An array that is too small fails
        // with an IndexOutOfRangeException partway through the copy.
        using (OrderedItemList.OrderedItemListEnumerator enumerator = this.GetItemEnumerator())
        {
            while (enumerator.MoveNext())
            {
                TextBlock current = enumerator.Current;
                items[arrayIndex++] = current;
            }
        }
    }

    IEnumerator<TextBlock> IEnumerable<TextBlock>.GetEnumerator()
    {
        return this.GetItemEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetItemEnumerator();
    }

    public OrderedItemList.OrderedItemListEnumerator GetItemEnumerator()
    {
        return new OrderedItemList.OrderedItemListEnumerator(this.tree.GetNodeEnumerator());
    }

    public OrderedItemList.OrderedItemListEnumerator GetEnumeratorAt(int num)
    {
        return new OrderedItemList.OrderedItemListEnumerator(new NodeEnumerator<OrderedItemList.TreeNodeValue>(this.NodeAt(num)));
    }

    public OrderedItemList.OrderedItemListEnumerator GetEnumeratorFromPosition(int num)
    {
        return new OrderedItemList.OrderedItemListEnumerator(new NodeEnumerator<OrderedItemList.TreeNodeValue>(this.NodeAtPosition(num)));
    }

    void IList<TextBlock>.Insert(int index, TextBlock item)
    {
        throw new NotSupportedException();
    }

    void ICollection<TextBlock>.Add(TextBlock item)
    {
        throw new NotSupportedException();
    }

    bool ICollection<TextBlock>.Remove(TextBlock item)
    {
        throw new NotSupportedException();
    }

    public partial struct OrderedItemListEnumerator : IEnumerator<TextBlock>, IDisposable, IEnumerator
    {
        internal NodeEnumerator<OrderedItemList.TreeNodeValue> Inner;

        internal OrderedItemListEnumerator(NodeEnumerator<OrderedItemList.TreeNodeValue> inner)
        {
            this.Inner = inner;
        }

        public TextBlock Current
        {
            get
            {
                return this.Inner.Current.Item;
            }
        }

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            return this.Inner.MoveNext();
        }

        public bool HasCurrent()
        {
            return this.Inner.HasNode();
        }

        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }

        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Keeps each node's item count and total length of its subtree, which index and position
    /// lookups walk down by.
    /// </summary>
    private partial struct NodeComparer : IRangeComparer<OrderedItemList.TreeNodeValue>
    {
        public int Compare(OrderedItemList.TreeNodeValue x, OrderedItemList.TreeNodeValue y)
        {
            // Ordering uses the item offsets, while equality is by reference, so two items at the
            // same offset are still different nodes.
            return x.Item.GetOffset().CompareTo(y.Item.GetOffset());
        }

        public bool AreEqual(OrderedItemList.TreeNodeValue x, OrderedItemList.TreeNodeValue y)
        {
            return (object)x.Item == (object)y.Item;
        }

        public void Track(TreeNode2<OrderedItemList.TreeNodeValue> node)
        {
            this.UpdateNode(node);
        }

        /// <summary>
        /// The removed node no longer counts, so the refresh starts from the node above it.
        /// </summary>
        public void Untrack(TreeNode2<OrderedItemList.TreeNodeValue> node)
        {
            if (node.Previous != null)
            {
                this.UpdateNode(node.Previous);
            }
        }

        public void Refresh(TreeNode2<OrderedItemList.TreeNodeValue> node)
        {
            // Count is 1 plus both subtree counts, and length is the item's own length plus both
            // subtree lengths. Example: an item of length 5 with a left subtree of 2 items
            // totalling 7 and a right subtree of 1 item of length 3 gives count 4 and length 15.
            int count = 1;
            int length = node.Value.Item.GetTotalLength();
            if (node.Parent != null)
            {
                count += node.Parent.Value.SubtreeCount;
                length += node.Parent.Value.SubtreeLength;
            }
            if (node.Next != null)
            {
                count += node.Next.Value.SubtreeCount;
                length += node.Next.Value.SubtreeLength;
            }
            node.Value.SubtreeCount = count;
            node.Value.SubtreeLength = length;
        }

        /// <summary>
        /// Recomputes the node and every node above it.
        /// </summary>
        public void UpdateNode(TreeNode2<OrderedItemList.TreeNodeValue> node)
        {
            for (; node != null; node = node.Previous)
            {
                this.Refresh(node);
            }
        }
    }

    internal partial struct TreeNodeValue
    {
        internal TextBlock Item;

        internal int SubtreeCount;

        internal int SubtreeLength;

        /// <summary>
        /// A new value describes a leaf: count 1 and the item's own total length. NodeComparer
        /// recomputes both once the node is in the tree.
        /// </summary>
        public TreeNodeValue(TextBlock item)
        {
            this.Item = item;
            this.SubtreeCount = 1;
            this.SubtreeLength = item.GetTotalLength();
        }

        public override string ToString()
        {
            return StringTable.Get(2070974019) + this.SubtreeCount.ToString() + StringTable.Get(2070974072) + this.SubtreeLength.ToString() + StringTable.Get(2070974356) + this.Item.GetLineNumber().ToString() + StringTable.Get(2070974347) + this.Item.GetOffset().ToString() + StringTable.Get(2070974382) + this.Item.GetTotalLength().ToString() + StringTable.Get(2070974414) + this.Item.GetBreakLength().ToString() + StringTable.Get(2071051878);
        }
    }
}

public sealed partial class ItemStack : ICloneable, IEnumerable<XmlPatternRule>, IEnumerable
{
    /// <summary>
    /// top is null when the stack is empty. Nodes are immutable, so any number of stacks can share
    /// them.
    /// </summary>
    private ItemStack.StackNode top;

    public ItemStack()
    {
    }

    /// <summary>
    /// Pop and Peek require a non-empty stack, because on an empty one top is null and
    /// dereferencing it throws. Check IsEmpty first.
    /// </summary>
    public XmlPatternRule Pop()
    {
        XmlPatternRule value = this.top.Value;
        this.top = this.top.Next;
        return value;
    }

    public XmlPatternRule Peek()
    {
        return this.top.Value;
    }

    public void Push(XmlPatternRule value)
    {
        this.top = new ItemStack.StackNode(this.top, value);
    }

    public bool IsEmpty()
    {
        return this.top == null;
    }

    /// <summary>
    /// The copy shares the same nodes. Since nodes never change, a Push or Pop on either stack
    /// leaves the other as it was.
    /// </summary>
    public ItemStack CopyStack()
    {
        return new ItemStack
        {
            top = this.top
        };
    }

    object ICloneable.Clone()
    {
        return this.CopyStack();
    }

    public ItemStack.ItemStackEnumerator GetStackEnumerator()
    {
        // A sentinel node whose Next is top lets the first MoveNext land on the top value. Values
        // come from top to bottom, and an empty stack gives no values.
        return new ItemStack.ItemStackEnumerator(new ItemStack.StackNode(this.top, null));
    }

    IEnumerator<XmlPatternRule> IEnumerable<XmlPatternRule>.GetEnumerator()
    {
        return this.GetStackEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetStackEnumerator();
    }

    public partial struct ItemStackEnumerator : IEnumerator<XmlPatternRule>, IDisposable, IEnumerator
    {
        private ItemStack.StackNode node;

        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }

        internal ItemStackEnumerator(ItemStack.StackNode node)
        {
            this.node = node;
        }

        public XmlPatternRule Current
        {
            get
            {
                return this.node.Value;
            }
        }

        public void Dispose()
        {
            this.node = null;
        }

        public bool MoveNext()
        {
            // Each step follows Next. After Dispose, node is null, so MoveNext must not be called
            // again.
            this.node = this.node.Next;
            return this.node != null;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }
    }

    internal sealed partial class StackNode
    {
        internal readonly ItemStack.StackNode Next;

        internal readonly XmlPatternRule Value;

        public StackNode(ItemStack.StackNode next, XmlPatternRule value)
        {
            this.Next = next;
            this.Value = value;
        }
    }
}

public sealed partial class PolicyTreeEditor : BinaryDocumentView
{
    private sealed partial class MenuItemEnumerable : IEnumerable<ToolStripItem>, IEnumerable, IEnumerator<ToolStripItem>, IDisposable, IEnumerator
    {
        [DebuggerHidden]
        public MenuItemEnumerable(int num)
        {
            this.state = num;
            this.initialThreadId = Environment.CurrentManagedThreadId;
        }

        bool IEnumerator.MoveNext()
        {
            try
            {
                // owner is read on each call. Every yielded item is therefore built with the
                // editor's current flags and format.
                PolicyTreeEditor editor = this.owner;
                switch (this.state)
                {
                    case 0:
                        this.state = -1;
                        // A List enumerator throws if the list changes while items are being
                        // yielded. The catch below disposes this enumerable and rethrows.
                        this.itemsEnumerator = this.items.GetEnumerator();
                        this.state = -3;
                        break;
                    case 1:
                        this.state = -3;
                        break;
                    case 2:
                        this.state = -3;
                        break;
                    default:
                        return false;
                }
                if (this.itemsEnumerator.MoveNext())
                {
                    ConfigItem current = this.itemsEnumerator.Current;
                    // Placeholder entries become separators and use state 1. Real entries use
                    // state 2. Both resume the same loop.
                    if (editor.IsPlaceholder(current))
                    {
                        this.currentItem = new ToolStripSeparator();
                        this.state = 1;
                        return true;
                    }
                    // The title is split at its first tab only. "Open\tCtrl+O" gives the label
                    // "Open" and the shortcut text "Ctrl+O", while "A\tB\tC" gives "A" and "B\tC".
                    // An empty label falls back to a StringTable text.
                    string[] array = current.title.Split(new char[]
                    {
                        '\t'
                    }, 2);
                    ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem((array[0].Length != 0) ? array[0] : StringTable.Get(2071040393));
                    if (array.Length > 1)
                    {
                        toolStripMenuItem.ShortcutKeyDisplayString = array[1];
                    }
                    // In the alternate format the flags are read from extraFlags, otherwise from
                    // flags. Either of the two low bits (mask 3) disables the item, and the bit
                    // with value 8 checks it.
                    bool flag = (!editor.isAlternateFormat) ? ((current.flags & 3U) != 0U) : ((current.extraFlags & 3U) != 0U);
                    bool flag2 = !editor.isAlternateFormat ? ((current.flags & 8U) != 0U) : ((current.extraFlags & 8U) != 0U);
                    toolStripMenuItem.Enabled = !flag;
                    toolStripMenuItem.Checked = flag2;
                    if (editor.isAlternateFormat && (current.extraFlags & 4096U) != 0U)
                    {
                        toolStripMenuItem.Font = new Font(toolStripMenuItem.Font, FontStyle.Bold);
                    }
                    // Unlike the other flags, right alignment is always read from flags, whatever
                    // the format.
                    if ((current.flags & 16384U) != 0U)
                    {
                        toolStripMenuItem.Alignment = ToolStripItemAlignment.Right;
                    }
                    toolStripMenuItem.ToolTipText = (current.isGroup ? null : (StringTable.Get(2071068096) + current.commandId));
                    if (current.isGroup)
                    {
                        // Child items are built recursively and turned into an array immediately.
                        // A group's whole submenu tree is therefore created when the group item is
                        // yielded.
                        toolStripMenuItem.DropDownItems.AddRange(System.Linq.Enumerable.ToArray<ToolStripItem>(editor.BuildMenuItems(current.children)));
                    }
                    this.currentItem = toolStripMenuItem;
                    this.state = 2;
                    return true;
                }
                // At the end the list enumerator is released and replaced with a default value,
                // and the state stays -1 so later calls return false.
                this.ReleaseEnumerator();
                this.itemsEnumerator = default(List<ConfigItem>.Enumerator);
                return false;
            }
            catch
            {
                ((IDisposable)this).Dispose();
                throw;
            }
        }
    }
}

public static partial class ItemLookup {
    private sealed partial class ItemLookupEnumerator : IEnumerable<ItemGroup>, IEnumerable, IEnumerator<ItemGroup>, IDisposable, IEnumerator
    {
        [DebuggerHidden]
        public ItemLookupEnumerator(int num)
        {
            this.state = num;
            this.initialThreadId = Environment.CurrentManagedThreadId;
        }

        bool IEnumerator.MoveNext()
        {
            switch (this.state)
            {
                case 0:
                    this.state = -1;
                    // If no group is found for source and name, the sequence is empty.
                    ItemGroup group = ItemLookup.FindGroup(this.source, this.name);
                    if (group == null)
                    {
                        return false;
                    }
                    this.memberKeys = group.GetMemberKeys();
                    this.index = 0;
                    break;
                case 1:
                    this.state = -1;
                    this.index++;
                    break;
                default:
                    return false;
            }
            for (; this.index < this.memberKeys.Length; this.index++)
            {
                // Each key gets its own MatchContext, so the delegate passed to FirstOrDefault
                // tests against that key. Every key scans Groups from the start.
                ItemLookup.MatchContext context = new ItemLookup.MatchContext();
                context.key = this.memberKeys[this.index];
                ItemGroup match = System.Linq.Enumerable.FirstOrDefault<ItemGroup>(ItemLookup.Groups, new Func<ItemGroup, bool>(context.Matches));
                // Keys that match no group are skipped. Duplicates are not removed, so the same
                // group can appear once for each key that finds it.
                if (match == null)
                {
                    continue;
                }
                this.current = match;
                this.state = 1;
                return true;
            }
            // The key array is dropped at the end, and because the state is -1, later calls return
            // false at the switch.
            this.memberKeys = null;
            return false;
        }
    }
}

internal sealed partial class FieldHolder
{
    private sealed partial class PublicFieldEnumerator : IEnumerable<VersionedKey>, IEnumerable, IEnumerator<VersionedKey>, IDisposable, IEnumerator
    {
        [DebuggerHidden]
        public PublicFieldEnumerator(int initialState)
        {
            this.state = initialState;
            this.initialThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        bool IEnumerator.MoveNext()
        {
            int num = this.state;
            FieldHolder holder = this.owner;
            if (num != 0)
            {
                if (num != 1)
                {
                    return false;
                }
                this.state = -1;
                this.index++;
            }
            else
            {
                this.state = -1;
                // Only public instance fields declared on FieldHolder itself are read. Reflection
                // does not promise any order for them, so do not rely on the order of the results.
                this.fields = typeof(FieldHolder).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                this.index = 0;
            }
            if (this.index >= this.fields.Length)
            {
                this.fields = null;
                return false;
            }
            // Each field's value is read from owner and cast. A field holding any other type makes
            // the cast throw InvalidCastException.
            VersionedKey value = (VersionedKey)this.fields[this.index].GetValue(holder);
            this.current = value;
            this.state = 1;
            return true;
        }
    }
}

public static partial class FileSearch {
    private sealed partial class FileEnumerator
    {
        private int state;

        private string currentFile;

        private int initialThreadId;

        private string path;

        internal string pathArgument;

        private IEnumerator<string> filesEnumerator;
    }
}

public sealed partial class PolicyTreeEditor
{
    private sealed partial class MenuItemEnumerable
    {
        private int state;

        private ToolStripItem currentItem;

        private int initialThreadId;

        private PolicyTreeEditor owner;

        private List<ConfigItem> items;

        private List<ConfigItem> itemsArgument;

        private List<ConfigItem>.Enumerator itemsEnumerator;

        [DebuggerHidden]
        void IDisposable.Dispose()
        {
            int num = this.state;
            // States -3, 1 and 2 are the ones in which the list enumerator is live, so only they
            // release it.
            if (num == -3 || num == 1 || num == 2)
            {
                this.ReleaseEnumerator();
            }
        }

        private void ReleaseEnumerator()
        {
            this.state = -1;
            ((IDisposable)this.itemsEnumerator).Dispose();
        }

        ToolStripItem IEnumerator<ToolStripItem>.Current
        {
            [DebuggerHidden]
            get
            {
                return this.currentItem;
            }
        }

        [DebuggerHidden]
        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }

        object IEnumerator.Current
        {
            [DebuggerHidden]
            get
            {
                return this.currentItem;
            }
        }

        [DebuggerHidden]
        IEnumerator<ToolStripItem> IEnumerable<ToolStripItem>.GetEnumerator()
        {
            MenuItemEnumerable result;
            if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId)
            {
                this.state = 0;
                result = this;
            }
            else
            {
                result = new MenuItemEnumerable(0);
                result.owner = this.owner;
            }
            // items is taken from itemsArgument in both branches. owner is copied only into a new
            // instance, because a reused instance already has it.
            result.items = this.itemsArgument;
            return result;
        }

        [DebuggerHidden]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<ToolStripItem>)this).GetEnumerator();
        }
    }
}

public static partial class ItemLookup {
    private sealed partial class ItemLookupEnumerator
    {
        private int state;

        private ItemGroup current;

        private int initialThreadId;

        private string source;

        private string sourceArgument;

        private string name;

        private string nameArgument;

        private string[] memberKeys;

        private int index;

        [DebuggerHidden]
        void IDisposable.Dispose()
        {
        }

        ItemGroup IEnumerator<ItemGroup>.Current
        {
            [DebuggerHidden]
            get
            {
                return this.current;
            }
        }

        [DebuggerHidden]
        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }

        object IEnumerator.Current
        {
            [DebuggerHidden]
            get
            {
                return this.current;
            }
        }

        [DebuggerHidden]
        IEnumerator<ItemGroup> IEnumerable<ItemGroup>.GetEnumerator()
        {
            ItemLookupEnumerator result;
            if (this.state == -2 && this.initialThreadId == Environment.CurrentManagedThreadId)
            {
                this.state = 0;
                result = this;
            }
            else
            {
                result = new ItemLookupEnumerator(0);
            }
            // Both arguments are copied in either branch, so every enumeration looks up the same
            // group.
            result.source = this.sourceArgument;
            result.name = this.nameArgument;
            return result;
        }

        [DebuggerHidden]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<ItemGroup>)this).GetEnumerator();
        }
    }
}

internal sealed partial class FieldHolder
{
    private sealed partial class PublicFieldEnumerator
    {
        private int state;

        private VersionedKey current;

        private int initialThreadId;

        public FieldHolder owner;

        private FieldInfo[] fields;

        private int index;

        [DebuggerHidden]
        void IDisposable.Dispose()
        {
        }

        VersionedKey IEnumerator<VersionedKey>.Current
        {
            [DebuggerHidden]
            get
            {
                return this.current;
            }
        }

        [DebuggerHidden]
        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }

        object IEnumerator.Current
        {
            [DebuggerHidden]
            get
            {
                return this.current;
            }
        }

        [DebuggerHidden]
        IEnumerator<VersionedKey> IEnumerable<VersionedKey>.GetEnumerator()
        {
            PublicFieldEnumerator result;
            if (this.state == -2 && this.initialThreadId == Thread.CurrentThread.ManagedThreadId)
            {
                this.state = 0;
                result = this;
            }
            else
            {
                result = new PublicFieldEnumerator(0);
                // A new instance needs owner copied in. A reused one already holds it.
                result.owner = this.owner;
            }
            return result;
        }

        [DebuggerHidden]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<VersionedKey>)this).GetEnumerator();
        }
    }
}
