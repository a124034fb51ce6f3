/*
 * Event arguments that carry one IHistory item, which GetItem returns.
 */
using System;

public sealed class ItemEventArgs : EventArgs
{
    private IHistory item;
    public ItemEventArgs(IHistory item)
    {
        this.item = item;
    }

    public IHistory GetItem()
    {
        return item;
    }
}
