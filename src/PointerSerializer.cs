/*
 * Abstract base whose subclasses map pointers or write to a BinaryWriter.
 */
using System;

public abstract class PointerSerializer {
  protected PointerSerializer() {
  }

  internal abstract IntPtr Serialize(IntPtr p0);
  internal abstract void Serialize(System.IO.BinaryWriter p0);
}
