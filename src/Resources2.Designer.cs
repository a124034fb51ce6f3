using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[DebuggerNonUserCode]
internal sealed class Resources2
{
    private static System.Resources.ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal Resources2()
    {
    }

    internal static System.Resources.ResourceManager ResourceManager
    {
        get
        {
            if (resourceMan == null)
                resourceMan = new System.Resources.ResourceManager(StringTable.Get(2071006376), typeof(Resources2).Assembly);

            return resourceMan;
        }
    }

    internal static CultureInfo Culture
    {
        get { return resourceCulture; }
    }

    internal static void SetCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static Bitmap Bitmap01
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006419), resourceCulture); }
    }

    internal static Bitmap Bitmap02
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006463), resourceCulture); }
    }

    internal static Bitmap Bitmap03
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006227), resourceCulture); }
    }

    internal static Bitmap Bitmap04
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006222), resourceCulture); }
    }

    internal static Bitmap Bitmap05
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006257), resourceCulture); }
    }

    internal static Bitmap Bitmap06
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006242), resourceCulture); }
    }

    internal static Bitmap Bitmap07
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006294), resourceCulture); }
    }

    internal static Bitmap Bitmap08
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006274), resourceCulture); }
    }

    internal static Bitmap Bitmap09
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006325), resourceCulture); }
    }

    internal static Bitmap Bitmap10
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006308), resourceCulture); }
    }

    internal static Bitmap Bitmap11
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006617), resourceCulture); }
    }

    internal static Bitmap Bitmap12
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006605), resourceCulture); }
    }

    internal static Bitmap Bitmap13
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006640), resourceCulture); }
    }

    internal static Bitmap Bitmap14
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006636), resourceCulture); }
    }

    internal static Bitmap Bitmap15
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006687), resourceCulture); }
    }

    internal static Bitmap Bitmap16
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006667), resourceCulture); }
    }

    internal static Bitmap Bitmap17
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006714), resourceCulture); }
    }

    internal static Bitmap Bitmap18
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006493), resourceCulture); }
    }

    internal static Bitmap Bitmap19
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071055431), resourceCulture); }
    }

    internal static Bitmap Bitmap20
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006477), resourceCulture); }
    }

    internal static Bitmap Bitmap21
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006521), resourceCulture); }
    }

    internal static Bitmap Bitmap22
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006544), resourceCulture); }
    }

    internal static Bitmap Bitmap23
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006542), resourceCulture); }
    }

    internal static Bitmap Bitmap24
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006567), resourceCulture); }
    }

    internal static Bitmap Bitmap25
    {
        get { return (Bitmap)ResourceManager.GetObject(StringTable.Get(2071006872), resourceCulture); }
    }
}
