using System.Collections.Generic;

/// <summary>
/// The embedded managed resources of a .NET assembly, and whether they may be written back.
/// </summary>
public sealed class EmbeddedResourceSet
{
    private readonly List<ResourceEntry4> resources = new List<ResourceEntry4>();
    private bool hasResources;
    private bool locked;
    private string blockReason;

    /// <summary>
    /// True once the assembly's metadata was read; an empty set from a file that is not managed
    /// stays false.
    /// </summary>
    public bool HasResources()
    {
        return this.hasResources;
    }

    public void SetHasResources(bool value)
    {
        this.hasResources = value;
    }

    /// <summary>
    /// A strong-named assembly: any rewrite breaks its signature.
    /// </summary>
    public bool IsLocked()
    {
        return this.locked;
    }

    public void SetLocked(bool value)
    {
        this.locked = value;
    }

    public string GetBlockReason()
    {
        return this.blockReason;
    }

    public void SetBlockReason(string value)
    {
        this.blockReason = value;
    }

    /// <summary>
    /// The embedded resources can be rewritten only in a read assembly with no reason against it.
    /// </summary>
    public bool AllowsBinaryEdit()
    {
        return this.HasResources() && this.GetBlockReason() == null;
    }

    public List<ResourceEntry4> GetResources()
    {
        return this.resources;
    }
}
