using System;

/// <summary>
/// A red-black tree of <see cref="TreeNode2{T}"/> nodes. In a node, Parent is the left child, Next
/// the right child, Previous the parent, and IsFlagged marks a red node. The host keeps the values
/// that nodes sum up over their subtrees: Track after a node's children changed (it walks up to the
/// root), Refresh for a node moved by a rotation, Untrack for the parent of a node taken out.
/// </summary>
internal sealed class BalancedTree<T, Host> where Host : IRangeComparer<T>
{
	private Host host;
	private TreeNode2<T> root;
	private int count;

	public BalancedTree(Host host)
	{
		this.host = host;
	}

	public int Count
	{
		get { return count; }
	}

	public TreeNode2<T> Root
	{
		get { return root; }
	}

	public void Clear()
	{
		root = null;
		count = 0;
	}

	/// <summary> Adds a value at its place in the host's order. </summary>
	public void Add(T value)
	{
		TreeNode2<T> newNode = new TreeNode2<T>(value);
		if (root == null)
		{
			count++;
			root = newNode;
			root.IsFlagged = false;
			host.Track(root);
			return;
		}
		TreeNode2<T> node = root;
		while (true)
		{
			if (host.Compare(value, node.Value) < 0)
			{
				if (node.Parent == null)
				{
					InsertAsLeft(node, newNode);
					return;
				}
				node = node.Parent;
			}
			else
			{
				if (node.Next == null)
				{
					InsertAsRight(node, newNode);
					return;
				}
				node = node.Next;
			}
		}
	}

	/// <summary> Inserts newNode directly before node in order. </summary>
	public void InsertBefore(TreeNode2<T> node, TreeNode2<T> newNode)
	{
		if (node.Parent == null)
			InsertAsLeft(node, newNode);
		else
			InsertAsRight(node.Parent.FindLast(), newNode);
	}

	/// <summary> Inserts newNode directly after node in order. </summary>
	public void InsertAfter(TreeNode2<T> node, TreeNode2<T> newNode)
	{
		if (node.Next == null)
			InsertAsRight(node, newNode);
		else
			InsertAsLeft(node.Next.FindRoot(), newNode);
	}

	/// <summary> Removes the node the enumerator stands on. </summary>
	public void Remove(NodeEnumerator<T> position)
	{
		if (position.node == null)
			throw new ArgumentOutOfRangeException(nameof(position));
		RemoveNode(position.node);
		count--;
	}

	/// <summary> Returns an enumerator before the first node: MoveNext steps onto it. </summary>
	public NodeEnumerator<T> GetNodeEnumerator()
	{
		TreeNode2<T> head = new TreeNode2<T>(default(T));
		head.Next = root;
		return new NodeEnumerator<T>(head);
	}

	private void InsertAsLeft(TreeNode2<T> parentNode, TreeNode2<T> newNode)
	{
		parentNode.Parent = newNode;
		newNode.Previous = parentNode;
		newNode.IsFlagged = true;
		count++;
		host.Track(newNode);
		FixAfterInsert(newNode);
	}

	private void InsertAsRight(TreeNode2<T> parentNode, TreeNode2<T> newNode)
	{
		parentNode.Next = newNode;
		newNode.Previous = parentNode;
		newNode.IsFlagged = true;
		count++;
		host.Track(newNode);
		FixAfterInsert(newNode);
	}

	private void FixAfterInsert(TreeNode2<T> node)
	{
		TreeNode2<T> parentNode = node.Previous;
		if (parentNode == null)
		{
			node.IsFlagged = false;
			return;
		}
		if (!parentNode.IsFlagged)
			return;
		// A red parent is never the root, so the grandparent exists.
		TreeNode2<T> grandparent = parentNode.Previous;
		TreeNode2<T> uncle = grandparent.Parent == parentNode ? grandparent.Next : grandparent.Parent;
		if (uncle != null && uncle.IsFlagged)
		{
			parentNode.IsFlagged = false;
			uncle.IsFlagged = false;
			grandparent.IsFlagged = true;
			FixAfterInsert(grandparent);
			return;
		}
		if (node == parentNode.Next && parentNode == grandparent.Parent)
		{
			RotateLeft(parentNode);
			node = node.Parent;
		}
		else if (node == parentNode.Parent && parentNode == grandparent.Next)
		{
			RotateRight(parentNode);
			node = node.Next;
		}
		parentNode = node.Previous;
		grandparent = parentNode.Previous;
		parentNode.IsFlagged = false;
		grandparent.IsFlagged = true;
		if (node == parentNode.Parent && parentNode == grandparent.Parent)
			RotateRight(grandparent);
		else
			RotateLeft(grandparent);
	}

	private void RemoveNode(TreeNode2<T> node)
	{
		if (node.Parent != null && node.Next != null)
		{
			// Two children: the next node in order takes this node's place.
			TreeNode2<T> successor = node.Next.FindRoot();
			RemoveNode(successor);
			ReplaceNode(node, successor);
			successor.Parent = node.Parent;
			if (successor.Parent != null)
				successor.Parent.Previous = successor;
			successor.Next = node.Next;
			if (successor.Next != null)
				successor.Next.Previous = successor;
			successor.IsFlagged = node.IsFlagged;
			host.Track(successor);
			node.Parent = node.Next = node.Previous = null;
			return;
		}
		TreeNode2<T> parentNode = node.Previous;
		TreeNode2<T> child = node.Parent ?? node.Next;
		ReplaceNode(node, child);
		if (parentNode != null)
			host.Untrack(node);
		if (!node.IsFlagged)
		{
			if (child != null && child.IsFlagged)
				child.IsFlagged = false;
			else
				FixAfterRemove(child, parentNode);
		}
		node.Parent = node.Next = node.Previous = null;
	}

	private static bool IsRed(TreeNode2<T> node)
	{
		return node != null && node.IsFlagged;
	}

	private void FixAfterRemove(TreeNode2<T> node, TreeNode2<T> parentNode)
	{
		if (parentNode == null)
			return;
		bool isLeft = node == parentNode.Parent;
		TreeNode2<T> sibling = isLeft ? parentNode.Next : parentNode.Parent;
		if (IsRed(sibling))
		{
			parentNode.IsFlagged = true;
			sibling.IsFlagged = false;
			if (isLeft)
				RotateLeft(parentNode);
			else
				RotateRight(parentNode);
			sibling = isLeft ? parentNode.Next : parentNode.Parent;
		}
		if (!parentNode.IsFlagged && !IsRed(sibling) && !IsRed(sibling.Parent) && !IsRed(sibling.Next))
		{
			sibling.IsFlagged = true;
			FixAfterRemove(parentNode, parentNode.Previous);
			return;
		}
		if (parentNode.IsFlagged && !IsRed(sibling) && !IsRed(sibling.Parent) && !IsRed(sibling.Next))
		{
			sibling.IsFlagged = true;
			parentNode.IsFlagged = false;
			return;
		}
		if (isLeft && !IsRed(sibling.Next))
		{
			sibling.IsFlagged = true;
			sibling.Parent.IsFlagged = false;
			RotateRight(sibling);
		}
		else if (!isLeft && !IsRed(sibling.Parent))
		{
			sibling.IsFlagged = true;
			sibling.Next.IsFlagged = false;
			RotateLeft(sibling);
		}
		sibling = isLeft ? parentNode.Next : parentNode.Parent;
		sibling.IsFlagged = parentNode.IsFlagged;
		parentNode.IsFlagged = false;
		if (isLeft)
		{
			sibling.Next.IsFlagged = false;
			RotateLeft(parentNode);
		}
		else
		{
			sibling.Parent.IsFlagged = false;
			RotateRight(parentNode);
		}
	}

	private void ReplaceNode(TreeNode2<T> oldNode, TreeNode2<T> newNode)
	{
		if (oldNode.Previous == null)
			root = newNode;
		else if (oldNode.Previous.Parent == oldNode)
			oldNode.Previous.Parent = newNode;
		else
			oldNode.Previous.Next = newNode;
		if (newNode != null)
			newNode.Previous = oldNode.Previous;
	}

	private void RotateLeft(TreeNode2<T> node)
	{
		TreeNode2<T> right = node.Next;
		ReplaceNode(node, right);
		node.Next = right.Parent;
		if (node.Next != null)
			node.Next.Previous = node;
		right.Parent = node;
		node.Previous = right;
		host.Refresh(node);
		host.Refresh(right);
	}

	private void RotateRight(TreeNode2<T> node)
	{
		TreeNode2<T> left = node.Parent;
		ReplaceNode(node, left);
		node.Parent = left.Next;
		if (node.Parent != null)
			node.Parent.Previous = node;
		left.Next = node;
		node.Previous = left;
		host.Refresh(node);
		host.Refresh(left);
	}
}
