/*
 * Caches rendered resource previews as raw 32-bit ARGB pixel frames, keyed by the identity of a
 * blob's segment arrays. RenderAndCache decodes pixels on the calling thread and runs
 * RenderRequest.Render on the UI thread, which builds bitmaps and stores their pixels;
 * RenderAndCache then disposes those bitmaps. TryGetCachedBitmaps later rebuilds new Bitmap
 * objects from the stored frames. The dictionary and the pending set are shared state, touched
 * only under syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public static partial class BitmapCache
{
    private static readonly Dictionary<CacheKey,CachedEntry> cache=new Dictionary<CacheKey,CachedEntry>();
    /// <summary>
    /// Holds keys whose render is in progress, so a second RenderAndCache for the same key returns
    /// at once instead of rendering twice.
    /// </summary>
    private static readonly HashSet<CacheKey> pending=new HashSet<CacheKey>();
    private static readonly object syncRoot=new object();
    public static bool TryGetCachedBitmaps(ResourceBlob blob,out List<KeyValuePair<string,Bitmap>> bitmaps,out string label)
    {
        bitmaps=null;
        label=string.Empty;
        CachedEntry entry;
        // Only the lookup is locked; building the bitmaps happens outside the lock. A null blob or
        // an uncached key returns false, with bitmaps null and label empty.
        lock(syncRoot){if(blob==null||!cache.TryGetValue(new CacheKey(blob.Segments),out entry)){return false;}}
        // Each call yields new Bitmap objects, which the caller owns and must dispose.
        bitmaps=CreateBitmaps(entry);
        label=entry.Label;
        return true;
    }
    public static void RenderAndCache(ResourceEntry5 resource,ResourceBlob blob)
    {
        var request=new RenderRequest{Source=resource};
        if(request.Source==null||blob==null){return;}
        request.Key=new CacheKey(blob.Segments);
        // Skips the work when the key is already cached or another caller has already claimed it
        // in pending.
        lock(syncRoot){if(cache.ContainsKey(request.Key)||!pending.Add(request.Key)){return;}}
        request.Bitmaps=null;
        request.Text=string.Empty;
        request.Pixels=null;
        request.Width=0;
        request.Height=0;
        // Decoding runs before the switch to the UI thread. Group resources, resources without
        // data and resources that fail to decode fall back to preview images in Render.
        request.Decoded=request.Source.GetData()!=null&&!ResourceImageHelper.IsGroupResource(request.Source)&&ResourceImageHelper.TryDecodePixels(request.Source.GetData(),out request.Width,out request.Height,out request.Pixels);
        // The finally releases the pending claim even if rendering throws. It also disposes the
        // rendered bitmaps, because Render has already copied their pixels into the cache.
        try{IconRenderer.RunOnUiThread(new Action(request.Render));}
        finally{lock(syncRoot){pending.Remove(request.Key);}if(request.Bitmaps!=null){foreach(var item in request.Bitmaps){if(item.Value!=null){item.Value.Dispose();}}}}
    }
    private static List<KeyValuePair<string,Bitmap>> CreateBitmaps(CachedEntry entry)
    {
        var bitmaps=new List<KeyValuePair<string,Bitmap>>(entry.Frames.Length);
        foreach(var frame in entry.Frames){bitmaps.Add(new KeyValuePair<string,Bitmap>(frame.Name,CreateBitmap(frame)));}
        return bitmaps;
    }
    private static byte[] GetPixels(Bitmap bitmap)
    {
        int width=bitmap.Width,height=bitmap.Height;
        var data=bitmap.LockBits(new Rectangle(0,0,width,height),ImageLockMode.ReadOnly,PixelFormat.Format32bppArgb);
        try
        {
            int rowBytes=width*4,stride,row;
            var pixels=new byte[rowBytes*height];
            stride=data.Stride;
            long address=data.Scan0.ToInt64();
            // A negative stride means the rows are stored bottom-up, so the address moves to the
            // lowest row in memory and the stride becomes positive. For example, with height 2,
            // stride -8 and Scan0 1000, the address becomes 992, which holds image row 1.
            if(stride<0){address+=(long)(height-1)*stride;stride=-stride;}
            // Rows are written top-down into a tight buffer of width*4 bytes per row, the layout
            // that CreateBitmap reads back.
            for(row=0;row<height;row++){Marshal.Copy(new IntPtr(address+(long)row*stride),pixels,(data.Stride<0?height-1-row:row)*rowBytes,rowBytes);}
            return pixels;
        }finally{bitmap.UnlockBits(data);}
    }
    private static Bitmap CreateBitmap(Frame frame)
    {
        var result=new Bitmap(frame.FrameWidth,frame.FrameHeight,PixelFormat.Format32bppArgb);
        // Pinned so GDI+ can read the array in place. DrawImage copies the pixels into result, so
        // the handle can be freed before returning.
        var handle=GCHandle.Alloc(frame.Data,GCHandleType.Pinned);
        try
        {
            using(var source=new Bitmap(frame.FrameWidth,frame.FrameHeight,frame.FrameWidth*4,PixelFormat.Format32bppArgb,handle.AddrOfPinnedObject()))
            {
                using(var graphics=Graphics.FromImage(result)){graphics.DrawImage(source,0,0,frame.FrameWidth,frame.FrameHeight);}
            }
            return result;
        }
        catch{result.Dispose();throw;}
        finally{handle.Free();}
    }
    private sealed partial class RenderRequest
    {
        /// <summary>
        /// Runs on the UI thread. Decoded pixels give one unnamed frame; otherwise the resource's
        /// own preview images are used. An entry that gives no image is cached with no frames.
        /// </summary>
        public void Render()
        {
            if(Decoded){Bitmaps=new List<KeyValuePair<string,Bitmap>>{new KeyValuePair<string,Bitmap>(null,ResourceImageHelper.CreateBitmapFromPixels(Pixels,Width,Height))};Text=string.Format(StringTable.Get(2071066664),Width,Height);}
            else{string message;Bitmaps=ResourceImageHelper.GetPreviewImages(Source,out message);Text=message;}
            var frames=new List<Frame>();
            if(Bitmaps!=null){foreach(var item in Bitmaps){if(item.Value!=null){frames.Add(new Frame{Name=item.Key,FrameWidth=item.Value.Width,FrameHeight=item.Value.Height,Data=GetPixels(item.Value)});}}}
            lock(syncRoot){cache[Key]=new CachedEntry{Frames=frames.ToArray(),Label=Text};}
        }
    }
    private sealed partial class RenderRequest{public bool Decoded;public byte[] Pixels;public int Width,Height;public List<KeyValuePair<string,Bitmap>> Bitmaps;public string Text;public ResourceEntry5 Source;public CacheKey Key;}
    private sealed class CachedEntry{public Frame[] Frames;public string Label;}
    private sealed class Frame{public string Name;public int FrameWidth,FrameHeight;public byte[] Data;}
    private sealed class CacheKey:IEquatable<CacheKey>
    {
        private readonly byte[][] segments;private readonly int hashCode;
        /// <summary>
        /// Equality and hash use array identity, not contents, so equal bytes held in a different
        /// array give a different key.
        /// </summary>
        public CacheKey(byte[][] parts){segments=parts??new byte[0][];int hash=segments.Length;foreach(var part in segments){hash=hash*31+(part==null?0:RuntimeHelpers.GetHashCode(part));}hashCode=hash;}
        public bool Equals(CacheKey other){if(other==null||other.segments.Length!=segments.Length){return false;}for(int index=0;index<segments.Length;index++){if(!ReferenceEquals(segments[index],other.segments[index])){return false;}}return true;}
        public override bool Equals(object other){return Equals(other as CacheKey);}
        public override int GetHashCode(){return hashCode;}
    }
}
