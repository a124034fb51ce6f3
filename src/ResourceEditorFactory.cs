/*
 * Picks an editor object for a resource entry and answers two related questions about it: whether
 * it needs an HTML view and whether its type is recognised. CreateResourceEditor, RequiresHtmlView
 * and IsKnownResourceType run largely the same checks in the same order: a snapshot match, a
 * locked entry with a valid binary header, an unknown type with no resource, the Win32 resource
 * type, image detection, the string type name, a Delphi form check, and finally content detection
 * by ResourceTypeResolver. RecordSnapshot stores the entry's data array in a weak table, which the
 * first check reads. A change to one of the three chains can make its answer disagree with the
 * other two.
 */
using System;
using System.Linq;

public static class ResourceEditorFactory
{
    /// <summary>
    /// HasKnownExtension compares these entries exactly against a lowercased extension, so an entry
    /// matches only if it is stored in lowercase.
    /// </summary>
    private static readonly string[] KnownExtensions = new string[]
    {
        StringTable.epw(2071050312), StringTable.epw(2071061250),
        StringTable.epw(2071061301), StringTable.epw(2071061304),
        StringTable.epw(2071061283), StringTable.epw(2071061335),
        StringTable.epw(2071061338), StringTable.epw(2071061325),
        StringTable.epw(2071061361), StringTable.epw(2071061349),
        StringTable.epw(2071061352), StringTable.epw(2071063699),
        StringTable.epw(2071063686), StringTable.epw(2071063689),
    };

    /// <summary>
    /// A ConditionalWeakTable does not keep its keys alive, so a snapshot disappears together with
    /// its entry.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ResourceEntry5, byte[]> Snapshots = new System.Runtime.CompilerServices.ConditionalWeakTable<ResourceEntry5, byte[]>();

    public static IDocumentSource CreateResourceEditor(ResourceEntry5 x, out string y)
    {
        // y stays null except on the two failure paths below, which set a formatted message and
        // return DualModeEditor.
        y = null;
        if (Snapshots.TryGetValue(x, out byte[] ba))
        {
            // Using == on byte[] compares references, so the snapshot matches only while GetData()
            // returns the same array instance that RecordSnapshot stored; a different array, even
            // with equal contents, makes the snapshot be dropped.
            if (ba == x.GetData())
            {
                return new DualModeEditor();
            }
            Snapshots.Remove(x);
        }
        // A locked entry with a valid binary header gets this editor whatever its declared type.
        if (x.IsLocked2() && BinaryResourceFormat.IsValidHeader(x.GetData()))
        {
            return new StringTableEditor2();
        }
        // For an unknown type whose resource cannot be obtained, y names the type.
        if (ResourceFactory.IsUnknownResource(x.GetTypeId()) && x.TryGetResource() == null)
        {
            y = string.Format(LocalizedStrings.brk(), ResourceNames.GetTypeName(x.GetTypeId()));
            return new DualModeEditor();
        }
        Win32Resources.ResourceTypes bl = x.GetResourceType();
        // The Win32 type is checked before any name or content test, so the standard types listed
        // here never reach the name-based or content-based editors.
        switch (bl)
        {
            case Win32Resources.ResourceTypes.RT_STRING:
                return new StringTableEditor3();
            case Win32Resources.ResourceTypes.RT_ACCELERATOR:
                return new AcceleratorTablePanel();
            case Win32Resources.ResourceTypes.RT_VERSION:
                return new SettingsEditorPanel();
            case Win32Resources.ResourceTypes.RT_MANIFEST:
                return new XmlConfigEditor();
            case Win32Resources.ResourceTypes.RT_HTML:
                return new TextEditorPanel(StringTable.epw(2071047822), false);
            case Win32Resources.ResourceTypes.RT_MENU:
                return new PolicyTreeEditor();
            case Win32Resources.ResourceTypes.RT_DIALOG:
                return new ResourceEditorPanel();
            case Win32Resources.ResourceTypes.RT_MESSAGETABLE:
                return new StringTableEditor();
            case Win32Resources.ResourceTypes.RT_BITMAP:
            case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
            case Win32Resources.ResourceTypes.RT_GROUP_ICON:
            case Win32Resources.ResourceTypes.RT_ICON:
            case Win32Resources.ResourceTypes.RT_CURSOR:
                return new ImageResourceEditor();
        }
        if (ResourceImageHelper.IsStandardImage(x))
        {
            return new ImageResourceEditor();
        }
        IDocumentSource bm = CreateEditorForTypeName(x);
        if (bm != null)
        {
            return bm;
        }
        if (DelphiFormReader.IsFormResource(x))
        {
            try
            {
                // Parsing serves only as a validity test and its result is discarded; if it
                // throws, the exception message goes into y.
                DelphiFormReader.ParseFormObject(x.GetData());
                return new DesignerForm();
            }
            catch (Exception cy)
            {
                y = string.Format(LocalizedStrings.brl(), cy.Message);
                return new DualModeEditor();
            }
        }
        // This is the last resort, reached only when no type, image, name or form check matched.
        return CreateEditorByContent(x);
    }

    public static bool RequiresHtmlView(ResourceEntry5 x)
    {
        if (x == null)
        {
            return false;
        }
        // Each early return below mirrors the test at the same step of CreateResourceEditor.
        if (Snapshots.TryGetValue(x, out byte[] ba))
        {
            if (ba == x.GetData())
            {
                return false;
            }
        }
        if (x.IsLocked2() && BinaryResourceFormat.IsValidHeader(x.GetData()))
        {
            return false;
        }
        if (ResourceFactory.IsUnknownResource(x.GetTypeId()) && x.TryGetResource() == null)
        {
            return false;
        }
        switch (x.GetResourceType())
        {
            case Win32Resources.ResourceTypes.RT_BITMAP:
            case Win32Resources.ResourceTypes.RT_ICON:
            case Win32Resources.ResourceTypes.RT_MENU:
            case Win32Resources.ResourceTypes.RT_DIALOG:
            case Win32Resources.ResourceTypes.RT_STRING:
            case Win32Resources.ResourceTypes.RT_ACCELERATOR:
            case Win32Resources.ResourceTypes.RT_MESSAGETABLE:
            case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
            case Win32Resources.ResourceTypes.RT_GROUP_ICON:
            case Win32Resources.ResourceTypes.RT_VERSION:
            case Win32Resources.ResourceTypes.RT_MANIFEST:
            case Win32Resources.ResourceTypes.RT_CURSOR:
                return false;
            // RT_HTML is the only standard type for which this returns true.
            case Win32Resources.ResourceTypes.RT_HTML:
                return true;
        }
        if (ResourceImageHelper.IsStandardImage(x) || DelphiFormReader.IsFormResource(x))
        {
            return false;
        }
        string ba1 = GetUpperTypeName(x);
        // For these two names the result is true only when the data is not valid XML, which is the
        // case where CreateEditorForTypeName returns a TextEditorPanel instead of an XmlEditor.
        if (ba1 == StringTable.epw(2071063740) || ba1 == StringTable.epw(2071063713))
        {
            return !XmlChecker.IsValidXml(x.GetData());
        }
        if (IsKnownTypeName(x))
        {
            return false;
        }
        // Otherwise the result is true whenever the resolver returns anything other than eqn.
        return HasDetectedContent(x);
    }

    public static bool IsKnownResourceType(ResourceEntry5 x)
    {
        // A snapshot match counts as not known, but a locked entry with a valid header counts as
        // known.
        if (Snapshots.TryGetValue(x, out byte[] ba))
        {
            if (ba == x.GetData())
            {
                return false;
            }
        }
        if (x.IsLocked2() && BinaryResourceFormat.IsValidHeader(x.GetData()))
        {
            return true;
        }
        if (ResourceFactory.IsUnknownResource(x.GetTypeId()) && x.TryGetResource() == null)
        {
            return false;
        }
        switch (x.GetResourceType())
        {
            case Win32Resources.ResourceTypes.RT_BITMAP:
            case Win32Resources.ResourceTypes.RT_ICON:
            case Win32Resources.ResourceTypes.RT_MENU:
            case Win32Resources.ResourceTypes.RT_DIALOG:
            case Win32Resources.ResourceTypes.RT_STRING:
            case Win32Resources.ResourceTypes.RT_ACCELERATOR:
            case Win32Resources.ResourceTypes.RT_MESSAGETABLE:
            case Win32Resources.ResourceTypes.RT_GROUP_CURSOR:
            case Win32Resources.ResourceTypes.RT_GROUP_ICON:
            case Win32Resources.ResourceTypes.RT_VERSION:
            case Win32Resources.ResourceTypes.RT_HTML:
            case Win32Resources.ResourceTypes.RT_MANIFEST:
            case Win32Resources.ResourceTypes.RT_CURSOR:
                return true;
        }
        // The checks run in order and short-circuit, so the content resolver runs only when all
        // the cheaper checks fail.
        if (ResourceImageHelper.IsStandardImage(x) || IsKnownTypeName(x) || DelphiFormReader.IsFormResource(x) || HasDetectedContent(x))
        {
            return true;
        }
        return false;
    }

    private static bool IsKnownTypeName(ResourceEntry5 x)
    {
        string ba = GetUpperTypeName(x);
        // These are the same nine names that CreateEditorForTypeName branches on. A name added to
        // only one of the two makes IsKnownResourceType and CreateResourceEditor disagree about
        // that entry.
        return ba == StringTable.epw(2071063767)
            || ba == StringTable.epw(2071063750)
            || ba == StringTable.epw(2071047696)
            || ba == StringTable.epw(2071063740)
            || ba == StringTable.epw(2071063713)
            || ba == StringTable.epw(2071063796)
            || ba == StringTable.epw(2071063806)
            || ba == StringTable.epw(2071063786)
            || ba == StringTable.epw(2071063576);
    }

    private static IDocumentSource CreateEditorForTypeName(ResourceEntry5 x)
    {
        string ba = GetUpperTypeName(x);
        // Several names share an editor: two return ResourceTextEditor and two return
        // ResourceTreeViewer.
        if (ba == StringTable.epw(2071063767))
        {
            return new TreeDataEditor();
        }
        if (ba == StringTable.epw(2071063750))
        {
            return new ResourceTextEditor();
        }
        if (ba == StringTable.epw(2071047696))
        {
            return new ResourceTextEditor();
        }
        if (ba == StringTable.epw(2071063740) || ba == StringTable.epw(2071063713))
        {
            if (XmlChecker.IsValidXml(x.GetData()))
            {
                return new XmlEditor();
            }
            return new TextEditorPanel(StringTable.epw(2071063566), true);
        }
        if (ba == StringTable.epw(2071063796))
        {
            return new KeyValueViewer();
        }
        if (ba == StringTable.epw(2071063806))
        {
            return new ResourceTreeViewer();
        }
        if (ba == StringTable.epw(2071063786))
        {
            return new TypeLibViewer();
        }
        if (ba == StringTable.epw(2071063576))
        {
            return new ResourceTreeViewer();
        }
        return null;
    }

    /// <summary>
    /// Returns null when there is no module, when IsOrdinal() is true, or when the name is empty. Null
    /// matches no name in the comparisons.
    /// </summary>
    private static string GetUpperTypeName(ResourceEntry5 x)
    {
        if (x == null || x.GetTypeId() == null || x.GetTypeId().IsOrdinal() || string.IsNullOrEmpty(x.GetTypeId().GetStringName()))
        {
            return null;
        }
        // The name is compared after ToUpperInvariant, so "abc" and "ABC" select the same editor.
        return x.GetTypeId().GetStringName().ToUpperInvariant();
    }

    private static string GetResourceNameText(ResourceEntry5 x)
    {
        // Ordinal names have no text, so in that case the resolver receives null as the name.
        if (x.GetResourceName() == null || x.GetResourceName().IsOrdinal())
        {
            return null;
        }
        return x.GetResourceName().GetStringName();
    }

    private static IDocumentSource CreateEditorByContent(ResourceEntry5 x)
    {
        // The resolver's string output is discarded. Three results map to TextEditorPanel variants
        // and every other result gets DualModeEditor.
        switch (ResourceTypeResolver.Resolve(GetResourceNameText(x), x.GetData(), out string _))
        {
            case ResolveResult.eql:
                return new TextEditorPanel(StringTable.epw(2071063566), true);
            case ResolveResult.eqm:
                return new TextEditorPanel(StringTable.epw(2071047822), false);
            case ResolveResult.eqj:
                return new TextEditorPanel(StringTable.epw(2071053810), false);
        }
        return new DualModeEditor();
    }

    private static bool HasDetectedContent(ResourceEntry5 x)
    {
        // This makes the same resolver call as CreateEditorByContent, but it treats every result
        // except eqn as detected, including results that get DualModeEditor there.
        return ResourceTypeResolver.Resolve(GetResourceNameText(x), x.GetData(), out string _) != ResolveResult.eqn;
    }

    public static void RecordSnapshot(ResourceEntry5 x)
    {
        // ConditionalWeakTable.Add throws if the key already exists, so the old snapshot is
        // removed first. The table then holds whatever array GetData() returns at this moment.
        Snapshots.Remove(x);
        Snapshots.Add(x, x.GetData());
    }

    public static bool HasKnownExtension(string x)
    {
        // GetExtension keeps the leading dot, so "Form.RES" becomes ".res" before the lookup.
        string cy = System.IO.Path.GetExtension(x).ToLowerInvariant();
        return KnownExtensions.Contains(cy);
    }
}
