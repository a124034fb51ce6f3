/*
 * Keeps Node blocks in a doubly linked chain headed by first, and only this class sets a node's
 * owner, previous and next. A node joins through Link, which throws for one that already has an
 * owner, and leaves through Remove or Replace, which clear all three fields so it can be linked
 * again.
 */
using System;

/// <summary>
/// Doubly linked list of Node blocks in content order; it sets the nodes' owner and links.
/// </summary>
internal sealed class NodeList
{
    private Node first;

    public Node First()
    {
        return first;
    }

    public void AddFirst(Node node)
    {
        Link(node, null, first);
    }

    public void InsertBefore(Node target, Node node)
    {
        // When target is first its previous is null, so Link makes node the new head.
        Link(node, target.previous, target);
    }

    public void InsertAfter(Node target, Node node)
    {
        Link(node, target, target.next);
    }

    /// <summary>
    /// Puts node where target was and returns node; target leaves the list.
    /// </summary>
    public Node Replace(Node target, Node node)
    {
        // Node takes over both of target's neighbour links, so target needs no separate Remove.
        Link(node, target.previous, target.next);
        target.owner = null;
        target.previous = target.next = null;
        return node;
    }

    public void Remove(Node node)
    {
        if (node.owner != this)
        {
            throw new InvalidOperationException();
        }
        if (node.previous != null)
        {
            node.previous.next = node.next;
        }
        else
        {
            first = node.next;
        }
        if (node.next != null)
        {
            node.next.previous = node.previous;
        }
        node.owner = null;
        node.previous = node.next = null;
    }

    private void Link(Node node, Node previous, Node next)
    {
        if (node.owner != null)
        {
            throw new InvalidOperationException();
        }
        node.owner = this;
        node.previous = previous;
        node.next = next;
        if (previous != null)
        {
            previous.next = node;
        }
        else
        {
            first = node;
        }
        if (next != null)
        {
            next.previous = node;
        }
    }
}
