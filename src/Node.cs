/// <summary>
/// Abstract element of a doubly linked NodeList; the links are internal fields for the list to
/// relink, exposed publicly as read-only properties.
/// </summary>
internal abstract class Node
{
    internal NodeList owner;

    internal Node previous;

    internal Node next;

    public abstract long Extent();

    public abstract void Extent(long first, long second);

    protected Node()
    {
    }

    public NodeList Owner
    {
        get { return owner; }
    }

    public Node Previous
    {
        get { return previous; }
    }

    public Node Next
    {
        get { return next; }
    }
}
