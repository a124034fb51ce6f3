/*
 * Checks that resource identifiers compare equal however they are built: from a type constant, a
 * number, a string or a handle. It also checks that a document finds entries and rejects
 * duplicates by that comparison.
 */
using System;
using Xunit;

public class ResourceIdTests
{
    [Fact]
    public void DocumentFindsAnEntryByIdsBuiltThroughOtherConstructors()
    {
        ResourceDocument document = ResourceDocument.CreateEmpty();
        ResourceEntry5 added = document.AddEntry(new ResourceId(Win32Resources.ResourceTypes.RT_RCDATA), new ResourceId("DATA"), 1033, new byte[] { 1, 2, 3 });
        // Rebuilt from the handle of a separate name instance, so the lookup cannot succeed by
        // sharing a reference.
        ResourceId name = new ResourceId(new ResourceId("DATA").GetHandle());

        // RT_RCDATA has ordinal 10, so a plain 10 finds the entry.
        Assert.Same(added, document.FindEntry(new ResourceId(10u), name, 1033));
        // The same type, name and language again counts as a duplicate.
        Assert.Throws<InvalidOperationException>(() => document.AddEntry(new ResourceId(10u), name, 1033, new byte[] { 4 }));
    }

    [Fact]
    public void HandleFormIsTheOrdinalItselfOrAPointerThatReadsBackAsTheName()
    {
        ResourceId ordinal = new ResourceId(Win32Resources.ResourceTypes.RT_ICON);
        // An ordinal's handle is the number itself, 3 for RT_ICON.
        Assert.Equal(new IntPtr(3), ordinal.GetHandle());
        ResourceId fromHandle = new ResourceId(ordinal.GetHandle());
        Assert.True(fromHandle.IsOrdinal());
        Assert.Equal(3, fromHandle.GetOrdinal());

        ResourceId named = new ResourceId("MY_ICON");
        ResourceId fromPointer = new ResourceId(named.GetHandle());
        Assert.False(fromPointer.IsOrdinal());
        Assert.Equal("MY_ICON", fromPointer.GetStringName());
        Assert.Equal(named, fromPointer);
        Assert.Equal(named.GetHashCode(), fromPointer.GetHashCode());
    }

    [Fact]
    public void AnOrdinalNeverEqualsANameEvenWhenTheNameIsItsNumber()
    {
        ResourceId ordinal = new ResourceId(1u);
        ResourceId numericName = new ResourceId("1");

        // Ordinal 1 and the name "1" stay distinct, while RT_CURSOR is ordinal 1; the operators
        // also accept null on either side.
        Assert.False(ordinal == numericName);
        Assert.False(ordinal.Equals(numericName));
        Assert.True(ordinal == new ResourceId(Win32Resources.ResourceTypes.RT_CURSOR));
        Assert.True((ResourceId)null == null);
        Assert.True(ordinal != null);
    }
}
