/// <summary>
/// Node holding a value with Parent, Next and Previous links; FindRoot climbs Parent links and
/// FindLast follows Next links.
/// </summary>
internal sealed class TreeNode2<T0>
{
    internal TreeNode2<T0> Parent;

    internal TreeNode2<T0> Next;

    internal TreeNode2<T0> Previous;

    internal T0 Value;

    internal bool IsFlagged;

    internal TreeNode2(T0 value)
    {
        Value = value;
    }

    internal TreeNode2<T0> FindRoot()
    {
        TreeNode2<T0> node = this;
        // The loop stops at the first node without a parent, so a node with none returns itself.
        while (node.Parent != null)
        {
            node = node.Parent;
        }
        return node;
    }

    internal TreeNode2<T0> FindLast()
    {
        TreeNode2<T0> node = this;
        while (node.Next != null)
        {
            node = node.Next;
        }
        return node;
    }
}
