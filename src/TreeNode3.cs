using System.Collections.Generic;

/// <summary>A tree node with text and child nodes.</summary>
public sealed class TreeNode3
{
    /// <summary>The node text.</summary>
    public string Text;

    /// <summary>The child nodes.</summary>
    public List<TreeNode3> Children = new();
}
