/*
 * Pairs a bitmap with its frame placements; Dispose releases the bitmap and nulls it, so repeat
 * calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public sealed class BitmapHolder : IDisposable
{
    public Bitmap Image;
    public List<Placement> Frames = new List<Placement>();

    public void Dispose()
    {
        if (Image != null)
        {
            Image.Dispose();
            Image = null;
        }
    }
}
