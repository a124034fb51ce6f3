/*
 * Holds one name with its list of values, which starts empty.
 */
using System.Collections.Generic;

public sealed class ResourceSymbols
{
    public string name;
    public List<string> values = new List<string>();
}
