/*
 * Holds an optional id, raw bytes and a list of component fields.
 */
using System;
using System.Collections.Generic;

public sealed class GroupEntry
{
    public Int32? Id;
    public byte[] Data;
    public List<ComponentField> Items = new List<ComponentField>();
}
