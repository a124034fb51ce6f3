/*
 * Outline source that reports no outline items: GetOutlineItems returns a new empty list and
 * ignores its buffer.
 */
using System.Collections.Generic;

public sealed class OperationParser : IOutlineSource
{
    public OperationParser()
    {
    }

    public List<TextRange> GetOutlineItems(TextBuffer analyzer)
    {
        var resultCatalog = new List<TextRange>();

        return resultCatalog;
    }
}
